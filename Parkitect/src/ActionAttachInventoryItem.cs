/// <summary>
/// Queued action that attaches an item to a person's inventory when triggered, skipping a missing
/// person and clearing both references afterwards.
/// </summary>
public class ActionAttachInventoryItem : IQueuedAction
{
    public Person person;

    public Item item;

    public void trigger()
    {
        if (person != null)
        {
            person.attachInventoryItem(item);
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
