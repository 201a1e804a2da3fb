/*
 * Lists the simulator's movies in a dropdown, each labelled with its translated name and its
 * duration in minutes, and selects the movie that is currently playing. The chosen option index
 * goes straight to setMovie, so the option order must match the movies array.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
	public class MotionSimulatorSettingsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField]
		TMP_Dropdown movieSelectionDropdown;

		MotionSimulator motionSimulator;

		public MotionSimulatorSettingsPanel()
		{
		}

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);
			motionSimulator = attraction as MotionSimulator;

			int currentIndex = 0;
			MotionSimulator.Movie currentMovie = motionSimulator.getCurrentMovie();
			for(int i=0;i < motionSimulator.movies.Length; i++)
			{
				movieSelectionDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString(motionSimulator.movies[i].name) + " (" + TextUtility.formatTimeMinutes(motionSimulator.movies[i].duration) + ")"));
				if(currentMovie == motionSimulator.movies[i])
				{
					currentIndex = i;
				}
			}
			movieSelectionDropdown.RefreshShownValue();
			// If the current movie is the first entry or matches none, currentIndex stays 0 and
			// the dropdown value is not assigned.
			if(currentIndex > 0)
			{
				movieSelectionDropdown.value = currentIndex;
			}
		}

		public void onMovieChanged(int optionIndex)
		{
			motionSimulator.setMovie(optionIndex);
		}
	}
}
