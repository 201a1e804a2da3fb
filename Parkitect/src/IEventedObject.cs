/// <summary>
/// An object whose event methods (IStartEvent, IUpdateEvent, ILateUpdateEvent, IFixedUpdateEvent) ObjectEventManager calls.
/// </summary>
public interface IEventedObject
{
}
