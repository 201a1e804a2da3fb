/// <summary>
/// Queued action that adds an item to a person's inventory, clearing both references afterwards.
/// </summary>
public class ActionPickupItem : IQueuedAction
{
    public Person person;

    public Item item;

    public void trigger()
    {
        // The inventory check means two queued pickups of one item add it only once.
        if (person != null && !person.isInInventory(item))
        {
            person.addToInventory(item);
        }

        person = null;
        item = null;
    }

    public void set(Person person, Item item)
    {
        this.person = person;
        this.item = item;
    }
}
