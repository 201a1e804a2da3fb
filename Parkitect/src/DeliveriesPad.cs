using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tile resource crates are delivered to (in the deliveries building, in front of a depot, or standing alone):
/// it stacks them on pallets until they are carried on to the shops that ordered them.
/// </summary>
public class DeliveriesPad : Path
{
    public delegate void OnDeliveryReceivedHandler(ResourceDelivery delivery);

    public event OnDeliveryReceivedHandler OnDeliveryReceived;

    // pallets stand on the four quarters of the tile
    private static readonly Vector3[] stackOffsets =
    {
        new Vector3(-0.25f, 0f, -0.25f),
        new Vector3(0.25f, 0f, -0.25f),
        new Vector3(-0.25f, 0f, 0.25f),
        new Vector3(0.25f, 0f, 0.25f)
    };

    private readonly List<DeliveryStack> stacks = new List<DeliveryStack>();

    private bool hasPickupPosition;
    private Vector3 pickupPosition;

    /// <summary>
    /// Where staff stand to pick up crates from this pad (by default on the pad itself).
    /// </summary>
    public void setPickupPosition(Vector3 pickupPosition)
    {
        this.pickupPosition = pickupPosition;
        hasPickupPosition = true;

        // Existing pallets take the new position. Pallets added later get it from
        // getStackPickupPosition.
        foreach (DeliveryStack stack in stacks)
        {
            stack.pickupPosition = pickupPosition;
        }
    }

    private Vector3 getStackPickupPosition()
    {
        return hasPickupPosition ? pickupPosition : centerPosition;
    }

    public override void Initialize()
    {
        base.Initialize();

        // trucks bring the park's orders to the pads of deliveries buildings and to standalone ones; a depot's pad gets its
        // crates through the transport system
        if (!isPreview && getPrefabType() != Prefabs.DeliveriesPadDepot && !gameController.park.deliveriesPads.Contains(this))
        {
            gameController.park.deliveriesPads.Add(this);
        }
    }

    public void receiveDelivery(ResourceDelivery delivery)
    {
        // The crate is stacked before the event fires, so handlers find it on the pad and may
        // remove it again.
        getStackWithFewestDeliveries().addDelivery(delivery);

        if (OnDeliveryReceived != null)
        {
            OnDeliveryReceived(delivery);
        }
    }

    /// <summary>
    /// Picks an empty pallet first, then adds pallets up to one per quarter, then picks the pallet
    /// with the fewest crates (the first among equals). Example: counts 2,1,1,3 pick the second
    /// pallet.
    /// </summary>
    private DeliveryStack getStackWithFewestDeliveries()
    {
        if (stacks.Count < stackOffsets.Length)
        {
            foreach (DeliveryStack stack in stacks)
            {
                if (stack.Count == 0)
                {
                    return stack;
                }
            }

            // Pallets are only removed in onKill, so the current count is the index of the next
            // free quarter.
            return addStack(stackOffsets[stacks.Count]);
        }

        DeliveryStack result = stacks[0];
        foreach (DeliveryStack stack in stacks)
        {
            if (stack.Count < result.Count)
            {
                result = stack;
            }
        }

        return result;
    }

    private DeliveryStack addStack(Vector3 offset)
    {
        DeliveryPalette paletteGO = ScriptableSingleton<AssetManager>.Instance.deliveryPaletteGO;

        DeliveryPalette palette;
        if (paletteGO != null)
        {
            palette = Instantiate(paletteGO);
        }
        else
        {
            palette = new GameObject("DeliveryPalette").AddComponent<DeliveryPalette>();
        }

        palette.transform.parent = transform;
        // The offset turns with the pad, so the quarters follow its rotation.
        palette.transform.position = centerPosition + transform.rotation * offset;
        palette.transform.rotation = transform.rotation;

        DeliveryStack stack = new DeliveryStack(palette, getStackPickupPosition());
        stacks.Add(stack);
        return stack;
    }

    /// <summary>
    /// The crates waiting on this pad (a copy, so crates can be removed while going through it).
    /// </summary>
    public List<ResourceDelivery> getDeliveries()
    {
        List<ResourceDelivery> deliveries = new List<ResourceDelivery>();
        foreach (DeliveryStack stack in stacks)
        {
            deliveries.AddRange(stack.getDeliveries());
        }

        return deliveries;
    }

    public void removeDelivery(ResourceDelivery delivery)
    {
        foreach (DeliveryStack stack in stacks)
        {
            if (stack.contains(delivery))
            {
                stack.removeDelivery(delivery);
                return;
            }
        }
    }

    protected override void onKill()
    {
        // the crates stay where they are when the pad goes
        foreach (ResourceDelivery delivery in getDeliveries())
        {
            // Removal unparents and shows the crate again before it is dropped where it stands.
            removeDelivery(delivery);
            if (delivery != null && !delivery.hasBeenKilled)
            {
                delivery.drop(delivery.transform.position);
            }
        }

        foreach (DeliveryStack stack in stacks)
        {
            if (stack.palette != null)
            {
                Destroy(stack.palette.gameObject);
            }
        }

        stacks.Clear();
        // base.onKill runs last, after the pallets and the crates have been dealt with.
        gameController.park.deliveriesPads.Remove(this);

        base.onKill();
    }
}
