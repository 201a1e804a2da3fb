/*
 * Lists the attraction's movies in a dropdown, each labelled with its translated name and its
 * duration in minutes, and selects the movie that is currently playing. A selection passes the
 * option index straight to setMovie, so the options must stay in the same order as the movies
 * array.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
	public class Cinema4DSettingsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField]
		TMP_Dropdown movieSelectionDropdown;

		Cinema4D cinema4D;

		public Cinema4DSettingsPanel()
		{
		}

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);
			cinema4D = attraction as Cinema4D;

			int currentIndex = 0;
			Cinema4D.Movie currentMovie = cinema4D.getCurrentMovie();
			for(int i=0;i < cinema4D.movies.Length; i++)
			{
				movieSelectionDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString(cinema4D.movies[i].name) + " (" + TextUtility.formatTimeMinutes(cinema4D.movies[i].duration) + ")"));
				if(currentMovie == cinema4D.movies[i])
				{
					currentIndex = i;
				}
			}
			movieSelectionDropdown.RefreshShownValue();
			if(currentIndex > 0)
			{
				movieSelectionDropdown.value = currentIndex;
			}
		}

		public void onMovieChanged(int optionIndex)
		{
			cinema4D.setMovie(optionIndex);
		}
	}
}
