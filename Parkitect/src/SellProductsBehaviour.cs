/// <summary>
/// Makes a shopkeeper staff the ProductShop they stand on. Entry checks that the tile is a
/// ProductShop, that the shop needs a shopkeeper and that it has none yet, and falls back to
/// RoamingBehaviour if any check fails. Initialize then registers the person as the shop's
/// shopkeeper, and leaving the behaviour unregisters them.
/// </summary>
public class SellProductsBehaviour : PersonBehaviour
{
    private ProductShop productShop;

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        // The shop is stored before base.onChangeToThisBehaviour runs, and base is only reached
        // when all three checks pass; each failing check logs a warning and switches to roaming
        // instead.
        this.productShop = this.person.currentBlock as ProductShop;
        if (this.productShop == null)
        {
            UnityEngine.Debug.LogWarning("Tried to sell products, but is not on a ProductShop tile!");
            this.person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }
        else if (!this.productShop.requiresShopkeeper)
        {
            UnityEngine.Debug.LogWarning("Tried to sell products in a shop (" + productShop.getReferenceName() + ") that doesn't require a shopkeeper!");
            this.person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }
        else if (this.productShop.shopkeeper != null)
        {
            UnityEngine.Debug.LogWarning("Tried to sell products in a shop (" + productShop.getReferenceName() + ") that already has a shopkeeper!");
            this.person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }

        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);
        // The cast assumes the person is a Shopkeeper.
        this.productShop.setShopkeeper((Shopkeeper)this.person);
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();
        // The slot is cleared only if this person still holds it, so a shopkeeper who has since
        // taken over the shop is not removed.
        if (this.productShop != null && this.productShop.shopkeeper == this.person)
        {
            this.productShop.setShopkeeper(null);
        }
    }

    public override string getDescription()
    {
        return I18N.GetString("Selling stuff");
    }
}
