using UnityEngine;

/// <summary>
/// The pallet resource crates are stacked on on a deliveries pad: crates sit in its crate slots, from the first one on
/// (one on top of the other above the pallet when it has no slots).
/// </summary>
public class DeliveryPalette : MonoBehaviour
{
    public Transform[] crateSlots = new Transform[0];

    public float crateHeight = 0.25f;

    public int maxVisibleCrates = 4;

    /// <summary>
    /// How many crates can be shown on the pallet at once.
    /// </summary>
    public int slotCount
    {
        get
        {
            // Without slots, maxVisibleCrates sets the limit.
            return crateSlots != null && crateSlots.Length > 0 ? crateSlots.Length : maxVisibleCrates;
        }
    }

    public Vector3 getSlotPosition(int index)
    {
        if (crateSlots != null && index < crateSlots.Length && crateSlots[index] != null)
        {
            return crateSlots[index].position;
        }

        // Also used past the slots or for an empty slot. Example: index 2 with crateHeight 0.25
        // sits 0.5 above the pallet.
        return transform.position + Vector3.up * crateHeight * index;
    }
}
