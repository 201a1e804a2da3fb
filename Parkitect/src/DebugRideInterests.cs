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
			foreach (Guest guest2 in this.gameController.park.getGuests())
			{
				GUILayout.Label(TextUtility.formatNumber(attraction.gaugeInterest(guest2), 2) + " / " + TextUtility.formatNumber(attraction.calculateIntensityBracketMatch(guest2), 2));
			}
			break;
		}
		case 1:
		{
			int num = 0;
			foreach (Guest guest3 in this.gameController.park.getGuests())
			{
				Attraction attraction2 = attraction;
				float num2 = attraction.gaugeInterest(guest3);
				foreach (Attraction attraction3 in this.gameController.park.getAttractions())
				{
					float num3 = attraction3.gaugeInterest(guest3);
					if (num3 > num2)
					{
						attraction2 = null;
						break;
					}
				}
				if (attraction2 == attraction)
				{
					num++;
				}
			}
			GUILayout.Label(TextUtility.formatNumber(num));
			break;
		}
		case 2:
		{
			int num4 = 0;
			foreach (Guest guest4 in this.gameController.park.getGuests())
			{
				foreach (Experience experience in guest4.experienceLog.getExperiences())
				{
					if (!(experience is LeftAttractionExperience))
					{
						continue;
					}
					LeftAttractionExperience leftAttractionExperience = experience as LeftAttractionExperience;
					if (leftAttractionExperience.stationController != null && leftAttractionExperience.stationController.getAttraction() == attraction)
					{
						num4++;
						break;
					}
				}
			}
			GUILayout.Label(TextUtility.formatNumber(num4) + " - " + TextUtility.formatPercentage((float)num4 / (float)this.gameController.park.getGuestCount()));
			break;
		}
		case 3:
		{
			int num5 = 0;
			foreach (Guest guest5 in this.gameController.park.getGuests())
			{
				foreach (Experience experience2 in guest5.experienceLog.getExperiences())
				{
					if (!(experience2 is LeftAttractionExperience))
					{
						continue;
					}
					LeftAttractionExperience leftAttractionExperience2 = experience2 as LeftAttractionExperience;
					if (leftAttractionExperience2.stationController != null && leftAttractionExperience2.stationController.getAttraction() == attraction)
					{
						num5++;
					}
				}
			}
			GUILayout.Label(TextUtility.formatNumber((float)num5 / (float)this.gameController.park.getGuestCount(), 2));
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
		return (float)Screen.width - 200f;
	}
}
