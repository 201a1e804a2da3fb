/*
 * Shows the park-wide average of seven guest needs on status bars and re-samples them in a
 * repeating cycle. recalculateAverages fills the average fields from every guest, and both the bar
 * lerp and the arrow update read those fields. Arrows are set after recalculating and before
 * lerping, so they compare the bars' old positions with the new averages. Each cycle recalculates,
 * sets the arrows, eases the bars toward the averages over about ten seconds of scaled time, then
 * waits ten more seconds.
 */
using System.Collections;
using UnityEngine;
using TMPro;

namespace Parkitect.UI.Extensions
{
	public class AverageGuestStatsTab : MonoBehaviour
	{
		[SerializeField]
		private PersonStatusBar happinessStatusBar;
		[SerializeField]
		private PersonStatusBar tirednessStatusBar;
		[SerializeField]
		private PersonStatusBar hungerStatusBar;
		[SerializeField]
		private PersonStatusBar thirstStatusBar;
		[SerializeField]
		private PersonStatusBar toiletStatusBar;
		[SerializeField]
		private PersonStatusBar nauseaStatusBar;
		[SerializeField]
		private PersonStatusBar immersionStatusBar;

		private float averageHappiness;
		private float averageTiredness;
		private float averageHunger;
		private float averageThirst;
		private float averageToilet;
		private float averageNausea;
		private float averageImmersion;

		private void OnEnable()
		{
			// StartCoroutine runs the loop up to its first yield at once. The lines after it then
			// snap every bar to the averages with t of 1, so the arrow update that follows
			// compares bars already at the averages.
			StartCoroutine(updateValues());

			recalculateAverages();
			updateValues(1f);
			updateArrowIndicators();
		}

		private IEnumerator updateValues()
		{
			while (true)
			{
				recalculateAverages();
				updateArrowIndicators();

				var t = 0f;
				while (t < 1f)
				{
					// Dividing by 10 makes t reach 1 after about ten seconds. Each step lerps from
					// the bar's current value, so at t 0.5 a bar moves half of its remaining gap.
					t += Time.deltaTime / 10f;
					updateValues(t);
					
					yield return null;
				}

				yield return new WaitForSeconds(10);
			}
		}

		private void recalculateAverages()
		{
			averageHappiness = 0;
			averageTiredness = 0;
			averageHunger = 0;
			averageThirst = 0;
			averageToilet = 0;
			averageNausea = 0;
			averageImmersion = 0;

			var guestCount = 0;

			foreach (var guest in GameController.Instance.park.getGuests())
			{
				averageHappiness += guest.Happiness;
				averageTiredness += guest.Tiredness;
				averageHunger += guest.Hunger;
				averageThirst += guest.Thirst;
				averageToilet += guest.ToiletUrgency;
				averageNausea += guest.Nausea;
				averageImmersion += guest.Immersion;

				guestCount++;
			}

			// With no guests every average stays 0 instead of being divided by zero.
			if (guestCount == 0) return;

			averageHappiness /= guestCount;
			averageTiredness /= guestCount;
			averageHunger /= guestCount;
			averageThirst /= guestCount;
			averageToilet /= guestCount;
			averageNausea /= guestCount;
			averageImmersion /= guestCount;
		}

		private void updateValues(float t)
		{
			//lerp the stats in a speed relative to the elapsed time

			happinessStatusBar.lerpValue(averageHappiness, t);
			tirednessStatusBar.lerpValue(averageTiredness, t);
			hungerStatusBar.lerpValue(averageHunger, t);
			thirstStatusBar.lerpValue(averageThirst, t);
			toiletStatusBar.lerpValue(averageToilet, t);
			nauseaStatusBar.lerpValue(averageNausea, t);
			immersionStatusBar.lerpValue(averageImmersion, t);
		}

		private void updateArrowIndicators()
		{
			happinessStatusBar.updateArrowIndicator(averageHappiness);
			tirednessStatusBar.updateArrowIndicator(averageTiredness);
			hungerStatusBar.updateArrowIndicator(averageHunger);
			thirstStatusBar.updateArrowIndicator(averageThirst);
			toiletStatusBar.updateArrowIndicator(averageToilet);
			nauseaStatusBar.updateArrowIndicator(averageNausea);
			immersionStatusBar.updateArrowIndicator(averageImmersion);
		}
	}
}
