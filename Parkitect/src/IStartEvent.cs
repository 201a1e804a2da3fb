/// <summary>
/// Evented object that is given a start callback through eventStart.
/// </summary>
public interface IStartEvent : IEventedObject
{
	void eventStart();
}
