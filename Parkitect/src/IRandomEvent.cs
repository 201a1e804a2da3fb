/// <summary>
/// An event the RandomEventManager may start in the park now and then (a food poisoning, a bus of guests, ...).
/// The manager asks each one whether it can start and how likely it is, starts one with trigger() and
/// notifyStart(), ticks it once a second of park time and ends it once mayStop() says so.
/// </summary>
public interface IRandomEvent
{
    /// <summary>Called once the park starts playing, also for a loaded park with the event running.</summary>
    void init();

    /// <summary>Called when the park stops playing.</summary>
    void stop();

    /// <summary>
    /// Whether this event can start now; only events that can start are weighed for the pick.
    /// </summary>
    bool canTrigger();

    /// <summary>The weight of this event when one of the events that can start is picked.</summary>
    float triggerChance();

    void trigger();

    /// <summary>Tells the player that the event started.</summary>
    void notifyStart();

    void tick();

    /// <summary>
    /// Checked on each tick while the event runs; end() follows once this returns true.
    /// </summary>
    bool mayStop();

    void end();
}
