/*
 * Scenario panel that edits the park's guest settings directly. Awake copies the current values
 * from GameController.Instance.park.settings into the sliders. Each public setter writes its
 * argument straight into the matching setting, so there is no separate apply step.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
public class ParkSettingsPanel : MonoBehaviour
{	
	public Slider maxGuestModifierSlider;
	public RangeSlider moneyRangeSlider;
	public Slider intensitySlider;
	public Slider happinessSlider;
	public Slider hungerSlider;
	public Slider thirstSlider;
	public Slider tirednessSlider;
	public Slider nauseaSlider;
	
	void Awake()
	{
		// Setting Slider.value raises onValueChanged when the value changes. Any setter wired to
		// that event receives the value just read.
		maxGuestModifierSlider.value = GameController.Instance.park.settings.maxGuestMultiplicator;
		// The money range is a min/max pair and is set in a single call.
		moneyRangeSlider.set(GameController.Instance.park.settings.moneyRangeMin, GameController.Instance.park.settings.moneyRangeMax);
		intensitySlider.value = GameController.Instance.park.settings.intensityMean;
		happinessSlider.value = GameController.Instance.park.settings.happinessMultiplicator;
		hungerSlider.value = GameController.Instance.park.settings.hungerMultiplicator;
		thirstSlider.value = GameController.Instance.park.settings.thirstMultiplicator;
		tirednessSlider.value = GameController.Instance.park.settings.tirednessMultiplicator;
		nauseaSlider.value = GameController.Instance.park.settings.nauseaMultiplicator;
	}
	
	public void setSpawnRate(float rate)
	{
		GameController.Instance.park.settings.maxGuestMultiplicator = rate;
	}

	public void setMoneyRange(float min, float max)
	{
		// Both bounds are stored as given, and min is not checked against max.
		GameController.Instance.park.settings.moneyRangeMin = min;
		GameController.Instance.park.settings.moneyRangeMax = max;
	}

	public void setIntensityMean(float value)
	{
		GameController.Instance.park.settings.intensityMean = value;
	}

	public void setHappinessMultiplicator(float value)
	{
		GameController.Instance.park.settings.happinessMultiplicator = value;
	}

	public void setHungerMultiplicator(float value)
	{
		GameController.Instance.park.settings.hungerMultiplicator = value;
	}

	public void setThirstMultiplicator(float value)
	{
		GameController.Instance.park.settings.thirstMultiplicator = value;
	}

	public void setTirednessMultiplicator(float value)
	{
		GameController.Instance.park.settings.tirednessMultiplicator = value;
	}

	public void setNauseaMultiplicator(float value)
	{
		GameController.Instance.park.settings.nauseaMultiplicator = value;
	}
}


}
