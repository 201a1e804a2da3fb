/// <summary>
/// A job about an item lying in the park (a crate to deliver, a trash bag to transport), so the JobAgency can find
/// and cancel the jobs of an item.
/// </summary>
public interface IItemJob
{
    SerializedMonoBehaviour item { get; }
}
