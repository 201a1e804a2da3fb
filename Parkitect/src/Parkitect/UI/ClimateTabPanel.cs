/*
 * Lets the player edit the park's monthly weather. A preset dropdown applies one of the weather
 * controller's named climates, and an advanced section, shown only for the trailing "Custom"
 * entry, edits one month at a time. Awake wires every control, works out which preset the current
 * climate matches, and loads month 0. The slider and temperature handlers write straight into the
 * climate month selected in monthsDropdown, so that dropdown's value is the state every editing
 * path reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
	public class ClimateTabPanel : MonoBehaviour
	{
		public ClimateTabPanel()
		{
		}

		private void Awake()
		{
			weatherController = GameController.Instance.park.weatherController;
			
			// The preset keys come first in dictionary order and "Custom" is added last, so its
			// index equals presets.Count, which both updatedPreset and selectPreset test.
			var options = new List<string>(weatherController.presets.Keys) {I18N.GetString("Custom")};
			presetsDrowdown.AddOptions(options);
			presetsDrowdown.onValueChanged.AddListener(updatedPreset);
			
			monthsDropdown.AddOptions(Calendar.getMonthNames());
			monthsDropdown.onValueChanged.AddListener(loadMonth);

			sunnySlider.onValueChanged.AddListener(updatedSunny);
			cloudySlider.onValueChanged.AddListener(updatedCloudy);
			rainySlider.onValueChanged.AddListener(updatedRainy);
			stormySlider.onValueChanged.AddListener(updatedStormy);
			temperatureSlider.onValueChanged.AddListener(updatedTemperature);
			
			advancedRectTransform.gameObject.SetActive(false);

			// All listeners are attached by this point, so the values assigned by selectPreset and
			// loadMonth run the same change handlers as player input.
			selectPreset();
			loadMonth(0);
		}

		/// <summary>
		/// Choosing Custom restarts editing at month 0 and shows the advanced controls. Any other
		/// index maps back to a key through the same Keys enumeration that built the option list.
		/// </summary>
		private void updatedPreset(int presetIndex)
		{
			if (presetIndex == weatherController.presets.Count)
			{
				monthsDropdown.value = 0;
				loadMonth(0);
				advancedRectTransform.gameObject.SetActive(true);
			}
			else
			{
				advancedRectTransform.gameObject.SetActive(false);
				var presetKey = weatherController.presets.Keys.ElementAt(presetIndex);
				weatherController.setPreset(presetKey);
			}
		}
		
		/// <summary>
		/// Finds the first preset whose twelve months all equal the park's climate. If none
		/// matches, the loop runs to the end and i reaches presets.Count, which selects Custom;
		/// with three presets and no match, i is 3.
		/// </summary>
		private void selectPreset()
		{
			int i = 0;
			foreach (var preset in weatherController.presets.Values)
			{
				bool allEqual = true;
				for(int month=0; month<12; month++)
				{
					WeatherController.WeatherMonth presetMonth = preset[month];
					WeatherController.WeatherMonth presetParkMonth = weatherController.Climate[month];
					if (!presetMonth.Equals(presetParkMonth))
					{
						allEqual = false;
						break;
					}
				}
				
				if (allEqual)
					break;
				
				i++;
			}
			
			presetsDrowdown.value = i;
			advancedRectTransform.gameObject.SetActive(i == weatherController.presets.Count);
		}
		
		/// <summary>
		/// Copies the month's weather rates and temperature range into the controls, matching each
		/// weather entry by its type. A type the month lacks leaves its slider at its previous
		/// value. Each slider assignment that changes a value runs updateWeather, which writes the
		/// rate back to the month selected in monthsDropdown.
		/// </summary>
		private void loadMonth(int month)
		{
			WeatherController.WeatherMonth weatherMonth = weatherController.Climate[month];
			foreach (WeatherController.WeatherType weatherType in weatherMonth.Weathers)
			{
				if(weatherType is WeatherController.Sunny)
				{
					sunnySlider.value = weatherType.Rate;
					continue;
				}
				
				if (weatherType is WeatherController.Cloudy)
				{
					cloudySlider.value = weatherType.Rate;
					continue;
				}
				
				if (weatherType is WeatherController.Rainy)
				{
					rainySlider.value = weatherType.Rate;
					continue;
				}
				
				if (weatherType is WeatherController.Stormy)
				{
					stormySlider.value = weatherType.Rate;
					continue;
				}
			}

			temperatureSlider.set(weatherMonth.MinTemperature, weatherMonth.MaxTemperature);
			temperatureText.text = I18N.GetString("{0} - {1}", TextUtility.formatTemperature(weatherMonth.MinTemperature), TextUtility.formatTemperature(weatherMonth.MaxTemperature));
		}

		/// <summary>
		/// Updates the entry whose runtime type equals weatherType exactly. If the month has no
		/// such entry, a new one is built through its parameterless constructor, given the rate and
		/// appended.
		/// </summary>
		private void updateWeather(float newValue, Type weatherType)
		{
			WeatherController.WeatherMonth month = weatherController.Climate[monthsDropdown.value];
			foreach (var weatherTypeItem in month.Weathers)
			{
				if (weatherTypeItem.GetType() == weatherType)
				{
					weatherTypeItem.Rate = newValue;
					return;
				}
			}

			WeatherController.WeatherType weatherTypeObj = Activator.CreateInstance(weatherType) as WeatherController.WeatherType;
			weatherTypeObj.Rate = newValue;
			month.Weathers.Add(weatherTypeObj);
			return;
		}
		
		private void updatedSunny(float newValue)
		{
			updateWeather(newValue, typeof(WeatherController.Sunny));
		}

		private void updatedRainy(float newValue)
		{
			updateWeather(newValue, typeof(WeatherController.Rainy));
		}

		private void updatedCloudy(float newValue)
		{
			updateWeather(newValue, typeof(WeatherController.Cloudy));
		}

		private void updatedStormy(float newValue)
		{
			updateWeather(newValue, typeof(WeatherController.Stormy));
		}

		/// <summary>
		/// Stores the new range in the selected month and refreshes the label with the same format
		/// loadMonth uses.
		/// </summary>
		private void updatedTemperature(float min, float max)
		{
			WeatherController.WeatherMonth month = weatherController.Climate[monthsDropdown.value];
			month.MinTemperature = min;
			month.MaxTemperature = max;
			temperatureText.text = I18N.GetString("{0} - {1}", TextUtility.formatTemperature(min), TextUtility.formatTemperature(max));
		}
		
		[SerializeField]
		private TMP_Dropdown monthsDropdown;
		
		[SerializeField]
		private Slider sunnySlider;
		
		[SerializeField]
		private Slider cloudySlider;
		
		[SerializeField]
		private Slider rainySlider;
		
		[SerializeField]
		private Slider stormySlider;
		
		[SerializeField]
		private RangeSlider temperatureSlider;
		
		[SerializeField]
		private TextMeshProUGUI temperatureText;
		
		[SerializeField]
		private RectTransform advancedRectTransform;
		
		[SerializeField]
		private TMP_Dropdown presetsDrowdown;
		
		private WeatherController weatherController;
	}
}
