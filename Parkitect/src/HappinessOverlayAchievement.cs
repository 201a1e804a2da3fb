/// <summary>
/// Completes the first time a stat visualizer is switched on and it is the happiness visualizer for
/// people. Disabling a visualizer, or turning on any other kind, does nothing.
/// </summary>
internal class HappinessOverlayAchievement : AbstractAchievement
{
    public HappinessOverlayAchievement(string name) : base(name)
    {
    }

    public override void initialize()
    {
        InternalEventManager.Instance.OnStatVisualizerChanged += check;
    }

    private void check(StatVisualizer statVisualizer, bool enabled)
    {
        if (enabled && statVisualizer is PersonStatVisualizerHappiness)
        {
            setCompleted();
        }
    }

    public override void deInitialize()
    {
        InternalEventManager.Instance.OnStatVisualizerChanged -= check;
    }
}
