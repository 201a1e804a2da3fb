using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the park visualizers that color every path by a value of it (decoration, trash, vandalism, rain
/// protection) from bad (red) to good (green), again every 1.5 seconds.
/// </summary>
public abstract class PathStatVisualizer : StatVisualizer
{
    private readonly Color badColor = new Color(0.8f, 0f, 0f);
    private readonly Color goodColor = new Color(0f, 0.8f, 0f);

    private int propertyColor;

    protected override void initialize()
    {
        // The property id is looked up once instead of on every color update.
        propertyColor = Shader.PropertyToID("_Color");
        legend.addEntry(badColor, getBadLegendText());
        legend.addEntry(goodColor, getGoodLegendText());
    }

    protected abstract string getBadLegendText();

    protected abstract string getGoodLegendText();

    /// <summary>
    /// How good the path is for this stat, 0 (bad) to 1 (good).
    /// </summary>
    protected abstract float getGoodnessFor(Path path);

    private static List<Path> getPaths()
    {
        List<Path> paths = new List<Path>();
        foreach (Block block in GameController.Instance.park.blockData.getAllBlocks())
        {
            Path path = block as Path;
            // Preview paths are skipped so ghosts are not colored.
            if (path != null && !path.isPreview)
            {
                paths.Add(path);
            }
        }

        return paths;
    }

    public override IEnumerator update()
    {
        // Runs until the coroutine is stopped. The path list is rebuilt on each pass, so paths
        // built meanwhile are colored too.
        while (true)
        {
            foreach (Path path in getPaths())
            {
                MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
                // Color.Lerp clamps goodness to 0..1, so out-of-range values show as pure red or
                // pure green.
                propertyBlock.SetColor(propertyColor, Color.Lerp(badColor, goodColor, getGoodnessFor(path)));
                Utility.attachMaterialManagerRecursive(path.transform, visualizerTag, material, propertyBlock, true);
            }

            yield return new WaitForSeconds(1.5f);
        }
    }

    protected override void onDestroy()
    {
        // Removes the material managers added under visualizerTag from all current paths.
        foreach (Path path in getPaths())
        {
            Utility.destroyMaterialManager(path.transform, visualizerTag, true);
        }
    }
}
