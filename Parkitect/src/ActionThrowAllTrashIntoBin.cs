/// <summary>
/// Queued action that makes a person empty all carried trash into a given bin, then clears both
/// references.
/// </summary>
public class ActionThrowAllTrashIntoBin : IQueuedAction
{
    public Person person;

    public TrashBin trashBin;

    public void trigger()
    {
        if (person != null)
        {
            person.throwAllTrashIntoBin(trashBin);
        }

        person = null;
        trashBin = null;
    }

    public void set(Person person, TrashBin trashBin)
    {
        this.person = person;
        this.trashBin = trashBin;
    }
}
