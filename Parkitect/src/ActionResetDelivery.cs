/// <summary>
/// Queued action that takes a delivery back from a person and hands it to the park to be reset.
/// </summary>
public class ActionResetDelivery : IQueuedAction
{
    public Person person;

    public ResourceDelivery delivery;

    public void trigger()
    {
        // The park reset happens only when the item was actually removed, so it is not reset
        // twice.
        if (person != null && person.removeFromInventory(delivery))
        {
            GameController.Instance.park.resetDelivery(delivery);
        }

        person = null;
        delivery = null;
    }

    public void set(Person person, ResourceDelivery delivery)
    {
        this.person = person;
        this.delivery = delivery;
    }
}
