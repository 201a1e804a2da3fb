/*
 * Debug window with one column per attraction showing one of four statistics: each guest's
 * interest and intensity match, how many guests like it best, how many guests have ridden it, and
 * average rides per guest. drawUI lays out the columns and, in the first view, adds a leading
 * column of guest name buttons whose rows line up with the per-guest values. drawAttractionInfo
 * computes the chosen statistic afresh from the guest list and each guest's experience log on
 * every draw.
 */
using UnityEngine;

public class DebugRideInterests : DebugWindow
{
	private string[] debuggers = new string[4] { "Interest per guest", "Highest interest count", "Guests been on ride", "Avg visits" };

	private int selectedDebugger;

	protected override void drawUI()
	{
		GUILayout.BeginVertical();
		this.selectedDebugger = GUILayout.SelectionGrid(this.selectedDebugger, this.debuggers, this.debuggers.Length);
		GUILayout.Label(this.debuggers[this.selectedDebugger]);
		GUILayout.BeginHorizontal();
		if (this.selectedDebugger == 0)
		{
			GUILayout.BeginVertical(GUILayout.Width(40f));
			// The 22-pixel gap sits above the guest names, in the place where each attraction
			// column shows its name button.
			GUILayout.Space(22f);
			foreach (Guest guest in this.gameController.park.getGuests())
			{
				if (GUILayout.Button(guest.getName()))
				{
					guest.onOpenInfoWindow();
				}
			}
			GUILayout.EndVertical();
		}
		foreach (Attraction attraction in this.gameController.park.getAttractions())
		{
			GUILayout.BeginVertical(GUILayout.Width(40f));
			if (GUILayout.Button(attraction.getCustomizedName()))
			{
				attraction.onOpenInfoWindow();
			}
			this.drawAttractionInfo(attraction);
			GUILayout.EndVertical();
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
	}

	private void drawAttractionInfo(Attraction attraction)
	{
		switch (this.selectedDebugger)
		{
		case 0:
		{
			foreach (Guest guest in this.gameController.park.getGuests())
			{
				// Each row shows gaugeInterest followed by calculateIntensityBracketMatch for one
				// guest, to two decimals, in the same guest order as the name column.
				GUILayout.Label(TextUtility.formatNumber(attraction.gaugeInterest(guest), 2) + " / " + TextUtility.formatNumber(attraction.calculateIntensityBracketMatch(guest), 2));
			}
			break;
		}
		case 1:
		{
			int highestInterestCount = 0;
			foreach (Guest guest in this.gameController.park.getGuests())
			{
				Attraction topAttraction = attraction;
				float interest = attraction.gaugeInterest(guest);
				foreach (Attraction otherAttraction in this.gameController.park.getAttractions())
				{
					float otherInterest = otherAttraction.gaugeInterest(guest);
					// A guest counts for this attraction only if no attraction scores strictly
					// higher. Ties count for every tied attraction, so the column totals can add
					// up to more than the number of guests.
					if (otherInterest > interest)
					{
						topAttraction = null;
						break;
					}
				}
				if (topAttraction == attraction)
				{
					highestInterestCount++;
				}
			}
			GUILayout.Label(TextUtility.formatNumber(highestInterestCount));
			break;
		}
		case 2:
		{
			int guestsBeenOnRide = 0;
			foreach (Guest guest in this.gameController.park.getGuests())
			{
				// The loop breaks at the first matching exit, so each guest counts at most once.
				foreach (Experience experience in guest.experienceLog.getExperiences())
				{
					if (!(experience is LeftAttractionExperience))
					{
						continue;
					}
					LeftAttractionExperience leftAttractionExperience = experience as LeftAttractionExperience;
					// Exits whose stationController is null are skipped.
					if (leftAttractionExperience.stationController != null && leftAttractionExperience.stationController.getAttraction() == attraction)
					{
						guestsBeenOnRide++;
						break;
					}
				}
			}
			// Shows the count and its share of all guests; 30 of 120 guests shows 25%.
			GUILayout.Label(TextUtility.formatNumber(guestsBeenOnRide) + " - " + TextUtility.formatPercentage((float)guestsBeenOnRide / (float)this.gameController.park.getGuestCount()));
			break;
		}
		case 3:
		{
			int visitCount = 0;
			foreach (Guest guest in this.gameController.park.getGuests())
			{
				foreach (Experience experience in guest.experienceLog.getExperiences())
				{
					if (!(experience is LeftAttractionExperience))
					{
						continue;
					}
					LeftAttractionExperience leftAttractionExperience = experience as LeftAttractionExperience;
					if (leftAttractionExperience.stationController != null && leftAttractionExperience.stationController.getAttraction() == attraction)
					{
						// Unlike the view above, there is no break here, so every matching exit
						// counts; 90 visits among 60 guests shows 1.50.
						visitCount++;
					}
				}
			}
			GUILayout.Label(TextUtility.formatNumber((float)visitCount / (float)this.gameController.park.getGuestCount(), 2));
			break;
		}
		}
	}

	public override string getName()
	{
		return "Ride Interests";
	}

	protected override float getWidth()
	{
		// Leaves 200 pixels of the screen width free.
		return Screen.width - 200f;
	}
}
