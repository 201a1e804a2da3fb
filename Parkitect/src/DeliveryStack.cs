/*
 * Crates are kept in arrival order, and a crate's index picks its slot. addDelivery and
 * removeDelivery change the list and then call arrange, which parents every crate to the pallet,
 * moves the first palette.slotCount crates into their slots and hides the rest. Removing a crate
 * shifts those after it down by one, so the first hidden crate comes into view. Without a pallet,
 * every crate stays visible and is not moved.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stack of resource crates on a pallet of a deliveries pad, waiting to be carried on. The crates that don't
/// fit on the pallet wait hidden until one is taken away. Staff pick crates up at pickupPosition.
/// </summary>
public class DeliveryStack
{
    private readonly List<ResourceDelivery> deliveries = new List<ResourceDelivery>();

    public DeliveryPalette palette { get; private set; }

    public Vector3 pickupPosition { get; set; }

    public DeliveryStack(DeliveryPalette palette, Vector3 pickupPosition)
    {
        this.palette = palette;
        this.pickupPosition = pickupPosition;
    }

    public int Count
    {
        get { return deliveries.Count; }
    }

    public bool contains(ResourceDelivery delivery)
    {
        return deliveries.Contains(delivery);
    }

    public IEnumerable<ResourceDelivery> getDeliveries()
    {
        return deliveries;
    }

    public void addDelivery(ResourceDelivery delivery)
    {
        // A crate added twice is ignored, so it never fills two slots or gets onHasBeenPutOnStack
        // again.
        if (deliveries.Contains(delivery))
        {
            return;
        }

        deliveries.Add(delivery);
        arrange();

        delivery.onHasBeenPutOnStack(this);
    }

    public void removeDelivery(ResourceDelivery delivery)
    {
        if (!deliveries.Remove(delivery))
        {
            return;
        }

        if (delivery != null)
        {
            // Crates past the visible slots were hidden and parented to the pallet, so a removed
            // crate is detached and shown again.
            delivery.transform.parent = null;
            delivery.gameObject.SetActive(true);
            delivery.onHasBeenRemovedFromStack(this);
        }

        arrange();
    }

    private void arrange()
    {
        for (int i = 0; i < deliveries.Count; i++)
        {
            ResourceDelivery delivery = deliveries[i];
            if (delivery == null)
            {
                continue;
            }

            // Example: with 4 slots and 6 crates, indices 4 and 5 are hidden and keep their
            // positions; once index 0 is removed, the crate that was at index 4 moves to slot 3.
            bool visible = palette == null || i < palette.slotCount;
            if (palette != null)
            {
                delivery.transform.parent = palette.transform;
                if (visible)
                {
                    delivery.transform.position = palette.getSlotPosition(i);
                }
            }

            delivery.gameObject.SetActive(visible);
        }
    }
}
