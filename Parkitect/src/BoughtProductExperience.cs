/*
 * Records a product purchase in a person's experience log. Only the product's reference name is
 * stored, so the product can be looked up again after loading.
 */
using UnityEngine;

/** an experience that stores which product the person bought (by the reference name of the product's prefab) */
public class BoughtProductExperience : Experience
{
    [Serialized]
    public string productReferenceName { get; private set; }

    private Product __product;

    /// <summary>
    /// Parameterless constructor used by deserialization; product is then resolved lazily from
    /// productReferenceName.
    /// </summary>
    public BoughtProductExperience() : base()
    {
    }

    public BoughtProductExperience(Vector3 position, Product product) : base(position)
    {
        this.__product = product;
        if (product != null)
        {
            this.productReferenceName = product.getReferenceName();
        }
    }

    public Product product
    {
        get
        {
            // The found prefab is cached. If no prefab has that name the value stays null, so the
            // lookup is retried on every access.
            if (__product == null && !string.IsNullOrEmpty(productReferenceName))
            {
                __product = ScriptableSingleton<AssetManager>.Instance.getPrefab<Product>(productReferenceName);
            }

            return __product;
        }
    }

    public override bool isEqualTo(Experience other)
    {
        // Two purchases of the same product count as equal, whichever Product instance each holds.
        return base.isEqualTo(other) && productReferenceName == (other as BoughtProductExperience).productReferenceName;
    }

    public override string getDescription()
    {
        string productName = "?";
        if (product != null)
        {
            productName = product.getColorizedName();
        }

        return I18N.GetString("Bought {0}", productName);
    }
}
