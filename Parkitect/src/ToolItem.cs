/// <summary>
/// A tool an employee holds while working (broom, wrench, camera phone). Tools are spawned into the hand from a pool
/// when needed and put away again, so they are never part of a savegame; the person's animator uses the tool poses
/// for them (Person.onChangeCarriedItem).
/// </summary>
public class ToolItem : Item
{
    protected override void Awake()
    {
        base.Awake();
        // Set after base.Awake, so it wins over anything base.Awake sets.
        dontSerialize = true;
    }
}
