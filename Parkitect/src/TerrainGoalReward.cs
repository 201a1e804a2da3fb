using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// A goal's reward of land: the land picked in the scenario editor becomes the park's.
/// </summary>
public class TerrainGoalReward : SerializedRawObject, IScenarioGoalReward, IEditableTerrain
{
    [Serialized]
    public TerrainCollection terrain { get; private set; }

    [Serialized]
    public Color color { get; private set; }

    public string name
    {
        get { return I18N.GetString("Land"); }
    }

    public string editorName
    {
        get { return I18N.GetString("Land"); }
    }

    // a new reward in the editor: no land yet, and a color of its own to tell it from the other rewards' land
    public void setup()
    {
        terrain = new TerrainCollection();
        // Random hue with fixed saturation 0.7 and full brightness, so every reward gets a bright
        // color.
        color = Color.HSVToRGB(Random.value, 0.7f, 1f);
    }

    public void reward()
    {
        // Marks every tile of the set as owned, whatever its state before.
        foreach (LandPatch landPatch in terrain.getLandPatches())
        {
            landPatch.Ownership = LandPatch.OwnershipState.OWNED;
        }
    }

    public ParkGoalRewardEntry getDisplayGO()
    {
        return ScriptableSingleton<UIAssetManager>.Instance.parkGoalRewardTerrainGO;
    }

    public void addEditorInstances(List<UIEntry<IEditable>> editorInstances)
    {
        // Makes a new panel on every call. The caller gets it through the list.
        GoalTerrainEditorPanel panel = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.terrainEditorPanelGO);
        panel.setObject(this);
        editorInstances.Add(panel);
    }
}
