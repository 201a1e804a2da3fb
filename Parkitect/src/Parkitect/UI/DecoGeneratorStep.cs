/*
 * Tree-placement page of the terrain generator. It maps three sliders onto the shared
 * TerrainGenerator's tree parameters and keeps a toggle list of tree presets. load runs from
 * setGenerator: it fills the sliders, gives the list its entry template and update callback,
 * indexes every preset and adds a list entry for each available one. save turns the slider
 * positions back into generator values and reports whether any of them differed. Preset toggles
 * write generator.treeGOPresets at once and are not part of save.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI {


public class DecoGeneratorStep : TerrainGeneratorStep {


	[SerializeField]
	public UIItemEntry treeTypeEntryGO;

	[SerializeField]
	private Slider treesSlider;
	[SerializeField]
	private Slider forestDensitySlider;
	[SerializeField]
	private Slider forestSizeSlider;

	[SerializeField]
	private UIListPanel treeTypeList;

	[SerializeField]
	private TreesPreset[] treeGOPresets = new TreesPreset[0];

	/// <summary>
	/// Presets whose toggle is checked, starting with those enabledByDefault. It is copied into a
	/// fresh array for the generator after every change.
	/// </summary>
	private List<TreesPreset> enabledTreePresets = new List<TreesPreset>();
	/// <summary>
	/// Keyed by each preset's first tree, because a list entry only carries that TreeEntity and
	/// updateEntry must find the preset from it. Two presets sharing a first tree would make
	/// Dictionary.Add throw.
	/// </summary>
	private Dictionary<TreeEntity,TreesPreset> treeEntityPresetAssoc = new Dictionary<TreeEntity,TreesPreset>();


	protected override void load()
	{
		// save stores the slider times 0.05, so dividing restores the position. For example,
		// randomTrees 0.025 gives a slider value of 0.5.
		treesSlider.value = generator.randomTrees / 0.05f;
		// The bounds are reversed, so a smaller treesScale gives a higher slider. For example, 0.1
		// maps to 0, 0.005 maps to 1, and 0.0525 maps to 0.5.
		forestSizeSlider.value = Mathf.InverseLerp(0.1f,0.005f,generator.treesScale);
		forestDensitySlider.value = generator.treeOdds;

            treeTypeList.setEntryUIGO(treeTypeEntryGO);
            treeTypeList.setUpdateViewAction(updateEntry);
            
		foreach(TreesPreset tP in treeGOPresets) {
                treeEntityPresetAssoc.Add(tP.treeGOs[0], tP);
                
                if (tP.enabledByDefault)
                {
                    enabledTreePresets.Add(tP);
                }
                
                // Presets whose first tree is unavailable get no list entry, but they stay in
                // enabledTreePresets if they are enabled by default.
                addTreeItem(tP.treeGOs[0]);
            }

            //auto active the assigned presets.
            generator.treeGOPresets = enabledTreePresets.ToArray();
        }

    public override bool save()
        {
            float randomTrees = treesSlider.value * 0.05f;
            float treesScale = Mathf.Lerp(0.1f,0.005f,forestSizeSlider.value);
            // The threshold has no slider of its own and follows the trees slider. A slider of 0
            // gives 1, and a slider of 1 gives 0.55.
            float treesThreshold = 1f- treesSlider.value * 0.45f;
            float treeOdds = forestDensitySlider.value;

            bool hasChanged = !randomTrees.Equals(generator.randomTrees) || !treesScale.Equals(generator.treesScale) || !treesThreshold.Equals(generator.treesThreshold) || !treeOdds.Equals(generator.treeOdds);

            generator.randomTrees = randomTrees;
            generator.treesScale = treesScale;
            generator.treesThreshold = treesThreshold;
            generator.treeOdds = treeOdds;
            // Set to a fixed value on every save and left out of hasChanged.
            generator.treeSpread = 2f;

            return hasChanged;
        }

        private void updateEntry(IUIListPanelEntry entryUI)
        {
            TreeTypeEntry ttEntry =  (entryUI as TreeTypeEntry);
            
            // Listeners are cleared before isOn is set, so that assignment calls no handler. It
            // also keeps an entry that is updated again from collecting duplicate handlers.
            ttEntry.toggle.onValueChanged.RemoveAllListeners();
            
            // Throws if the entry's object is not the first tree of some preset.
            TreesPreset preset = treeEntityPresetAssoc[ttEntry.getObject() as TreeEntity];
            
            ttEntry.toggle.isOn = enabledTreePresets.Contains(preset);
            
            ttEntry.toggle.onValueChanged.AddListener(
                enabled =>
                {
                    if (enabled)
                    {
                        enabledTreePresets.Add(preset);
                    }
                    else
                    {
                        enabledTreePresets.Remove(preset);
                    }

                    // Applied at once, so the next generation run uses the new selection without a
                    // save.
                    generator.treeGOPresets = enabledTreePresets.ToArray();
                }
            );
        }

        protected void addTreeItem(BuildableObject item)
        {
            
            if (!item.isAvailable())
            {
                return;
            }
            
            treeTypeList.addEntry(item);
        }


        /// <summary>
        /// Only the sliders are locked. The preset toggles stay usable during generation.
        /// </summary>
        public override void setInteractive(bool value)
        {
            treesSlider.interactable = value;
            forestSizeSlider.interactable = value;
            forestDensitySlider.interactable = value;
        }
    }
}
