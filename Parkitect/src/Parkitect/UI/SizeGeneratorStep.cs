/*
 * Size page of the terrain generator. It maps four numeric input fields and a flat-land toggle
 * onto the generator's dimensions and flatLand flag. save reports whether any of them differ from
 * the generator. Turning flat land on hides the window's option buttons through setOptionsEnabled,
 * and turning it off shows them again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {

public class SizeGeneratorStep : TerrainGeneratorStep {

	[SerializeField]
	private UIUnitInputField widthInputField;
	[SerializeField]
	private UIUnitInputField lengthInputField;
	[SerializeField]
	private UIUnitInputField heightInputField;
	[SerializeField]
	private UIUnitInputField landHeightInputField;
	[SerializeField]
	private Toggle flatLandToggle;

	public void generateFlatLandChanged(bool value)
	{
		// Option buttons are shown only when flat land is off.
		window.setOptionsEnabled(!value);
	}

	protected override void load()
	{
		// The fade is disabled while the stored value is applied, so the toggle shows its initial
		// state at once. The fade is then restored for user clicks.
		flatLandToggle.toggleTransition = Toggle.ToggleTransition.None;
		flatLandToggle.isOn = generator.flatLand;
		flatLandToggle.toggleTransition = Toggle.ToggleTransition.Fade;
		
		lengthInputField.setValue (generator.zSize);
		widthInputField.setValue (generator.xSize);
		heightInputField.setValue (generator.buildHeight);
		landHeightInputField.setValue (generator.landHeight);
		
		flatLandToggle.isOn = generator.flatLand;
	}

	public override bool save()
	{
		// Casting truncates the field values, so 12.7 becomes 12.
		int x = (int)widthInputField.getValue();
		int z = (int)lengthInputField.getValue();
		int terrainHeight = (int)landHeightInputField.getValue();
		int buildHeight = (int)heightInputField.getValue();
		bool flatLand = flatLandToggle.isOn;

		bool hasChanged = x != generator.xSize
			|| z != generator.zSize
			|| terrainHeight != generator.landHeight
			|| buildHeight != generator.buildHeight
			|| flatLand != generator.flatLand;

		generator.xSize = x;
		generator.zSize = z;
		generator.landHeight = terrainHeight;
		generator.buildHeight = buildHeight;
		generator.flatLand = flatLand;

		return hasChanged;
	}

	public override void setInteractive (bool value)
	{
		// Each UIUnitInputField needs a TMP_InputField on the same GameObject. That component is
		// the one being locked.
		widthInputField.GetComponent<TMP_InputField> ().interactable = value;
		lengthInputField.GetComponent<TMP_InputField> ().interactable = value;
		heightInputField.GetComponent<TMP_InputField> ().interactable = value;
		landHeightInputField.GetComponent<TMP_InputField> ().interactable = value;
		flatLandToggle.interactable = value;
	}
}
}
