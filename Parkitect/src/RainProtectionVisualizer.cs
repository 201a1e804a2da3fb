/// <summary>
/// Colors the paths by whether they are covered (by a roof or a tunnel) so guests stay dry there.
/// </summary>
public class RainProtectionVisualizer : PathStatVisualizer
{
    protected override string getBadLegendText()
    {
        return I18N.GetString("Not protected from rain");
    }

    protected override string getGoodLegendText()
    {
        return I18N.GetString("Protected from rain");
    }

    protected override float getGoodnessFor(Path path)
    {
        // No in-between values: only directly covered paths count as protected.
        return path.isDirectlyCovered() ? 1f : 0f;
    }
}
