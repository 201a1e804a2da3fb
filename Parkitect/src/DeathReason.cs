/// <summary>
/// Why a person died (Person.die): picks the notification text and is passed on to EventManager.OnPersonDied.
/// </summary>
public enum DeathReason
{
    DROWNED,
    COASTER_CRASHED
}
