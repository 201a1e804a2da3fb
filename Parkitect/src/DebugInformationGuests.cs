using System;
using System.Collections.Generic;
using UnityEngine;

public class DebugInformationGuests : DebugWindow
{
	private struct LastExperience
	{
		public Guest guest;

		public int timeSince;
	}

	private string[] debuggers = new string[2] { "Intensity distribution", "Longest time since ride" };

	private int selectedDebugger;

	protected override void drawUI()
	{
		GUILayout.BeginVertical();
		this.selectedDebugger = GUILayout.SelectionGrid(this.selectedDebugger, this.debuggers, this.debuggers.Length);
		GUILayout.Label(this.debuggers[this.selectedDebugger]);
		switch (this.selectedDebugger)
		{
		case 0:
			this.debuggerIntensityDistribution();
			break;
		case 1:
			this.debuggerLongestTimeSinceRide();
			break;
		}
		GUILayout.EndVertical();
	}

	private void debuggerIntensityDistribution()
	{
		int num = 11;
		int[] array = new int[num];
		IList<Guest> guests = this.gameController.park.getGuests();
		int num2 = 0;
		for (int i = 0; i < num; i++)
		{
			float num3 = (float)i / ((float)num - 1f);
			for (int j = 0; j < guests.Count; j++)
			{
				if (guests[j].MinIntensity <= num3 && guests[j].MaxIntensity >= num3)
				{
					array[i]++;
					num2++;
				}
			}
		}
		for (int k = 0; k < num; k++)
		{
			GUILayout.Box((k / 10f).ToString() + ": " + array[k], GUILayout.Width((float)array[k] / (float)num2 * 1000f));
		}
	}

	private void debuggerLongestTimeSinceRide()
	{
		List<LastExperience> list = new List<LastExperience>();
		foreach (Guest guest in this.gameController.park.getGuests())
		{
			List<Experience> experiences = guest.experienceLog.getExperiences();
			int num = guest.getTimeSpentInPark();
			for (int num2 = experiences.Count - 1; num2 >= 0; num2--)
			{
				if (experiences[num2] is LeftAttractionExperience)
				{
					num = ParkInfo.ParkTime - experiences[num2].timeStamp;
					break;
				}
			}
			LastExperience lastExperience = default(LastExperience);
			lastExperience.guest = guest;
			lastExperience.timeSince = num;
			LastExperience item = lastExperience;
			list.Add(item);
		}
		list.Sort((LastExperience x, LastExperience y) => y.timeSince.CompareTo(x.timeSince));
		GUILayout.BeginVertical(GUILayout.Width(40f));
		{
			foreach (LastExperience item2 in list)
			{
				if (GUILayout.Button(TextUtility.formatTime(item2.timeSince) + " - " + item2.guest.getName()))
				{
					item2.guest.onOpenInfoWindow();
				}
			}
			GUILayout.EndVertical();
			return;
		}
	}

	public override string getName()
	{
		return "Guests Info";
	}

	protected override float getWidth()
	{
		return 300f;
	}
}
