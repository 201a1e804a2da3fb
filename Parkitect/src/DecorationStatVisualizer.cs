using UnityEngine;

/// <summary>
/// Colors the paths by how well decorated the scenery around them is.
/// </summary>
public class DecorationStatVisualizer : PathStatVisualizer
{
    protected override string getBadLegendText()
    {
        return I18N.GetString("Bad decoration rating");
    }

    protected override string getGoodLegendText()
    {
        return I18N.GetString("Good decoration rating");
    }

    /// <summary>
    /// Maps the score onto 0..1 for coloring: -1 gives 0, 0 gives 0.5 and 1 gives 1.
    /// </summary>
    protected override float getGoodnessFor(Path path)
    {
        // the score runs from -1 to 1 (and is -1 while the path is dirty)
        return Mathf.InverseLerp(-1f, 1f, path.decoScore);
    }
}
