/// <summary>
/// A step of a long term plan: the experience the plan waits for, what to do when the step starts and when it has been
/// experienced, and what to do when the person's behaviour changes while waiting for it.
/// </summary>
public struct ExpectedExperience
{
    public delegate void TakeActionHandler();

    public delegate void BehaviourChangedHandler(PersonBehaviour oldBehaviour, PersonBehaviour newBehaviour);

    /// <summary>
    /// A plan's step counts as done when this is matched by Experience.isEqualTo, which ignores
    /// time and place.
    /// </summary>
    public Experience experience;

    public TakeActionHandler onStartedTakeAction;

    public TakeActionHandler onFinishedTakeAction;

    /// <summary>
    /// A struct, so copies share these delegates. Any handler left unset is null.
    /// </summary>
    public BehaviourChangedHandler OnBehaviourChanged;
}
