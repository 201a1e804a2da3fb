/// <summary>
/// Queued action that completes a handyman's crate delivery: the crate leaves the inventory, the
/// target receives it, a sound plays and the delivered counter is raised.
/// </summary>
public class ActionDeliverDelivery : IQueuedAction
{
    public Handyman handyman;

    public ResourceDelivery delivery;

    public void trigger()
    {
        // Later steps run only when the removal returns true, so a crate no longer in the
        // inventory is not delivered again.
        if (handyman != null && handyman.removeFromInventory(delivery) && delivery != null && delivery.deliverTo != null)
        {
            delivery.deliverTo.onReceiveResourceDelivery(delivery);
            ScriptableSingleton<SoundAssetManager>.Instance.haulerDeliverCrate.playFlat(handyman.transform);
            handyman.raiseCratesDelivered();
        }

        handyman = null;
        delivery = null;
    }

    public void set(Handyman handyman, ResourceDelivery delivery)
    {
        this.handyman = handyman;
        this.delivery = delivery;
    }
}
