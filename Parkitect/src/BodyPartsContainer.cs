using UnityEngine;

/// <summary>
/// The body parts a kind of person is stitched from (heads, torsos, legs), the hairstyles it can have and the wearables
/// it may be spawned with. A container can inherit from another one: asked with inherit, a list that is empty here is
/// taken from the inherited container (e.g. a unique person that only defines its own head).
/// </summary>
public class BodyPartsContainer : ScriptableObject
{
    public BodyPartsContainer inheritFrom;

    /// <summary>
    /// Lists default to empty rather than null, since getContainer reads the Length of each one.
    /// </summary>
    public GameObject[] heads = new GameObject[0];

    public GameObject[] torsos = new GameObject[0];

    public GameObject[] legs = new GameObject[0];

    public GameObject[] hairstyles = new GameObject[0];

    public WearableProduct[] accessories = new WearableProduct[0];

    public WearableProduct[] headItems = new WearableProduct[0];

    public WearableProduct[] faceItems = new WearableProduct[0];

    public int getHeadsCount(bool inherit)
    {
        return getContainer(c => c.heads, inherit).heads.Length;
    }

    public GameObject getHead(int index, bool inherit)
    {
        // Count and lookup resolve the same container. An index below the matching count, asked
        // with the same inherit flag, is valid; others throw IndexOutOfRangeException.
        return getContainer(c => c.heads, inherit).heads[index];
    }

    public int getTorsosCount(bool inherit)
    {
        return getContainer(c => c.torsos, inherit).torsos.Length;
    }

    public GameObject getTorso(int index, bool inherit)
    {
        return getContainer(c => c.torsos, inherit).torsos[index];
    }

    public int getLegsCount(bool inherit)
    {
        return getContainer(c => c.legs, inherit).legs.Length;
    }

    public GameObject getLegs(int index, bool inherit)
    {
        return getContainer(c => c.legs, inherit).legs[index];
    }

    public int getHairstylesCount(bool inherit)
    {
        return getContainer(c => c.hairstyles, inherit).hairstyles.Length;
    }

    public GameObject getHairstyle(int index, bool inherit)
    {
        return getContainer(c => c.hairstyles, inherit).hairstyles[index];
    }

    public int getAccessoriesCount(bool inherit)
    {
        return getContainer(c => c.accessories, inherit).accessories.Length;
    }

    public WearableProduct getAccessory(int index, bool inherit)
    {
        return getContainer(c => c.accessories, inherit).accessories[index];
    }

    public int getHeadItemsCount(bool inherit)
    {
        return getContainer(c => c.headItems, inherit).headItems.Length;
    }

    public WearableProduct getHeadItem(int index, bool inherit)
    {
        return getContainer(c => c.headItems, inherit).headItems[index];
    }

    public int getFaceItemsCount(bool inherit)
    {
        return getContainer(c => c.faceItems, inherit).faceItems.Length;
    }

    public WearableProduct getFaceItem(int index, bool inherit)
    {
        return getContainer(c => c.faceItems, inherit).faceItems[index];
    }

    /// <summary>
    /// This container, or with inherit the first container up the inheritance chain whose list isn't empty
    /// (or the last one of the chain if all are empty).
    /// </summary>
    private BodyPartsContainer getContainer(System.Func<BodyPartsContainer, System.Array> list, bool inherit)
    {
        // Caps the walk at 8 steps, so a cycle in inheritFrom can't loop forever. A deeper chain
        // yields the 8th ancestor, even if its list is empty.
        const int maxInheritanceDepth = 8;

        BodyPartsContainer container = this;
        // Without inherit, this container is returned even when its list is empty.
        for (int depth = 0; inherit && depth < maxInheritanceDepth; depth++)
        {
            if (list(container).Length > 0 || container.inheritFrom == null)
            {
                break;
            }

            container = container.inheritFrom;
        }

        return container;
    }
}
