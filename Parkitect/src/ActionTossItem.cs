/*
 * Queued action that makes a person toss an item about a rotation axis; person and item are
 * cleared afterwards, the axis is not.
 */
using UnityEngine;

public class ActionTossItem : IQueuedAction
{
    public Person person;

    public Item item;

    public Vector3 rotationAxis;

    public void trigger()
    {
        if (person != null)
        {
            person.tossItem(item, rotationAxis);
        }

        person = null;
        item = null;
    }

    /// <summary>
    /// Without an axis, Vector3.one is used.
    /// </summary>
    public void set(Person person, Item item)
    {
        set(person, item, Vector3.one);
    }

    public void set(Person person, Item item, Vector3 rotationAxis)
    {
        this.person = person;
        this.item = item;
        this.rotationAxis = rotationAxis;
    }
}
