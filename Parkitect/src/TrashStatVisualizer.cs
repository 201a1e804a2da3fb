using UnityEngine;

/// <summary>
/// Colors the paths by how much trash and vandalism dirties them.
/// </summary>
public class TrashStatVisualizer : PathStatVisualizer
{
    private const float maxDirt = 5f;

    protected override string getBadLegendText()
    {
        return I18N.GetString("Dirty");
    }

    protected override string getGoodLegendText()
    {
        return I18N.GetString("Clean");
    }

    protected override float getGoodnessFor(Path path)
    {
        // e.g. a dirt count of 0 gives 1, 2.5 gives 0.5, and 5 or more gives 0.
        return 1f - Mathf.Clamp01(path.dirtCount / maxDirt);
    }
}
