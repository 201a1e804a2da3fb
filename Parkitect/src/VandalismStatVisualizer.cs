using UnityEngine;

/// <summary>
/// Colors the paths by how many of their attachments (benches, bins, lamps) vandals broke.
/// </summary>
public class VandalismStatVisualizer : PathStatVisualizer
{
    private const float maxVandalizedObjects = 3f;

    protected override string getBadLegendText()
    {
        return I18N.GetString("Vandalized");
    }

    protected override string getGoodLegendText()
    {
        return I18N.GetString("Not vandalized");
    }

    protected override float getGoodnessFor(Path path)
    {
        // Three or more vandalized objects give 0, the worst value. One object gives 1 - 1/3 ≈
        // 0.67.
        return 1f - Mathf.Clamp01(path.vandalizedObjectsCount / maxVandalizedObjects);
    }
}
