/// <summary>
/// Delegate types of events that several classes raise.
/// </summary>
public class EventHandlers
{
    public delegate void OnCustomizedNameChangedHandler();
}
