/*
 * Ground-texture page of the terrain generator. load builds two toggle groups with one entry per
 * AssetManager terrain type, identified by its index in that list. It checks the generator's
 * current primary and secondary type and shows their textures. Any toggle change re-reads both
 * groups' active entries into the cached indices and preview images. save writes those indices,
 * the three sliders and the inverted secondary-amount slider back to the generator, and reports
 * whether anything differed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {

public class TerrainTypeGeneratorStep : TerrainGeneratorStep {

	[SerializeField]
	private ToggleGroup primaryTerrainToggleGroup;
	[SerializeField]
	private ToggleGroup  secondaryTerrainToggleGroup;

	[SerializeField]
	private RectTransform primaryTerrainPanel;
	[SerializeField]
	private RectTransform  secondaryTerrainPanel;

	[SerializeField]
	private TerrainTypeEntry terrainTypeEntryGO;

	[SerializeField]
	private Slider secondaryTerrainAmountSlider;
	[SerializeField]
	private Slider beachesSlider;
	[SerializeField]
	private Slider beachSizeSlider;
	[SerializeField]
	private Slider terrainTypeDiversitySlider;
	[SerializeField]
	private RawImage lowImage;
	[SerializeField]
	private RawImage highImage;

	/// <summary>
	/// Cached selection that terrainTypeSelected updates and save compares against the generator.
	/// </summary>
	private int primaryTerrainType;
	private int secondaryTerrainType;

	void loadTerrain(ToggleGroup toggleGroup, RawImage image, RectTransform panel, int @default)
	{
		int counter = 0;
		foreach(TerrainType terrainType in ScriptableSingleton<AssetManager>.Instance.terrainTypes)
		{
			TerrainTypeEntry terrainTypeButton = Instantiate(terrainTypeEntryGO);
			terrainTypeButton.toggle.group = toggleGroup;
			terrainTypeButton.toggle.isOn = (counter == @default);
			terrainTypeButton.terrainType = counter;
			if(counter == @default) {
				image.texture = terrainType.groundTexture;
			}
			terrainTypeButton.transform.SetParent(panel, false);

			// The listener is added after isOn is set, so the initial check does not run
			// terrainTypeSelected. That matters while the secondary group is still empty.
			terrainTypeButton.GetComponent<Toggle>().onValueChanged.AddListener(terrainTypeSelected);

			counter++;
		}
	}

	/// <summary>
	/// The argument is ignored. Both groups are read every time, so switch-off events also refresh
	/// the cache and the previews.
	/// </summary>
	void terrainTypeSelected(bool on)
	{
		TerrainTypeEntry primaryButtonEntry = primaryTerrainToggleGroup.GetActive().GetComponent<TerrainTypeEntry>();
		TerrainTypeEntry secondaryButtonEntry = secondaryTerrainToggleGroup.GetActive().GetComponent<TerrainTypeEntry>();
		
		primaryTerrainType = primaryButtonEntry.terrainType;
		secondaryTerrainType = secondaryButtonEntry.terrainType;
		
		// After a click, the previews show the entry's own image texture instead of
		// terrainType.groundTexture.
		lowImage.texture = primaryButtonEntry.image.texture;
		highImage.texture = secondaryButtonEntry.image.texture;
	}

	protected override void load()
	{
		primaryTerrainType = generator.primaryTerrainType;
		secondaryTerrainType = generator.secondaryTerrainType;
		loadTerrain(primaryTerrainToggleGroup,lowImage, primaryTerrainPanel, generator.primaryTerrainType);
		loadTerrain(secondaryTerrainToggleGroup,highImage, secondaryTerrainPanel, generator.secondaryTerrainType);

		// The slider shows the inverse of the threshold, so a threshold of 0.3 displays as 0.7.
		secondaryTerrainAmountSlider.value = 1f - generator.secondaryTerrainTypeThreshold;
		beachesSlider.value = generator.beachesValue;
		beachSizeSlider.value = generator.beachSize;
		terrainTypeDiversitySlider.value = generator.terrainTypeScale;
	}

	public override bool save()
	{
		// Reverses the load mapping: a slider value of 0.7 gives a threshold of 0.3.
		float secondaryTerrainTypeThreshold = 1 - secondaryTerrainAmountSlider.value;
		float beaches = beachesSlider.value;
		float beachSize = beachSizeSlider.value;
		float terrainTypeDiversity = terrainTypeDiversitySlider.value;

		bool hasChanged = primaryTerrainType != generator.primaryTerrainType
			|| secondaryTerrainType != generator.secondaryTerrainType
			|| !secondaryTerrainTypeThreshold.Equals (generator.secondaryTerrainTypeThreshold)
			|| !beaches.Equals (generator.beachesValue)
			|| !beachSize.Equals (generator.beachSize)
			|| !terrainTypeDiversity.Equals (generator.terrainTypeScale);

		generator.primaryTerrainType = primaryTerrainType;
		generator.secondaryTerrainType = secondaryTerrainType;
		generator.secondaryTerrainTypeThreshold = secondaryTerrainTypeThreshold;
		generator.beachesValue = beaches;
		generator.beachSize = beachSize;
		generator.terrainTypeScale = terrainTypeDiversity;

		return hasChanged;
	}

	public override void setInteractive (bool value)
	{
		// Collects the toggles that loadTerrain created under each panel.
		foreach(Toggle toggle in primaryTerrainPanel.GetComponentsInChildren<Toggle>()) {
			toggle.interactable = value;
		}

		foreach(Toggle toggle in secondaryTerrainPanel.GetComponentsInChildren<Toggle>()) {
			toggle.interactable = value;
		}
		
		secondaryTerrainAmountSlider.interactable = value;
		beachesSlider.interactable = value;
		beachSizeSlider.interactable = value;
		terrainTypeDiversitySlider.interactable = value;
	}
}
}
