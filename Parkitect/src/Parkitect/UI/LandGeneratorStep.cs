/*
 * Terrain-shape page of the generator. load copies four generator values into the sliders one to
 * one. save copies them back, derives the pool count and reports whether anything differed, which
 * lets the window decide whether to regenerate.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {

public class LandGeneratorStep : TerrainGeneratorStep {

	[SerializeField]
	private Slider hillsSlider;
	[SerializeField]
	private Slider valleysSlider;
	[SerializeField]
	private Slider waterSlider;

	[SerializeField]
	private Slider diversitySlider;

	protected override void load()
	{
		hillsSlider.value = generator.upMultiplier;
		valleysSlider.value = generator.downMultiplier;
		waterSlider.value = generator.filledHoles;
		diversitySlider.value = generator.terrainScale;
	}

	public override bool save()
	{
		float upMultiplier = hillsSlider.value ;
		float downMultiplier = valleysSlider.value;
		float filledHoles = waterSlider.value;
		// The pool count follows the water slider, truncated toward zero. For example, 0.5 gives
		// 25 and 0.03 gives 1.
		int pools = (int)(waterSlider.value * 50);
		float terrainScale = diversitySlider.value;

		bool hasChanged = !upMultiplier.Equals (generator.upMultiplier)
			|| !downMultiplier.Equals (generator.downMultiplier)
			|| !filledHoles.Equals (generator.filledHoles)
			|| pools != generator.pools
			|| !terrainScale.Equals (generator.terrainScale);

		generator.upMultiplier = upMultiplier;
		generator.downMultiplier = downMultiplier;
		generator.filledHoles = filledHoles;
		generator.pools = pools;
		// Fixed on every save and not included in hasChanged.
		generator.maxPoolSize = 60;
		generator.terrainScale = terrainScale;

		return hasChanged;
	}

	public override void setInteractive (bool value)
	{
		hillsSlider.interactable = value;
		valleysSlider.interactable = value;
		waterSlider.interactable = value;
		diversitySlider.interactable = value;
	}
}
}
