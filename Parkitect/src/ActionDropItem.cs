/// <summary>
/// Queued action that makes a person drop an item when triggered, then clears both references for
/// reuse from the pool.
/// </summary>
public class ActionDropItem : IQueuedAction
{
    public Person person;

    public Item item;

    public void trigger()
    {
        if (person != null)
        {
            person.dropItem(item);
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
