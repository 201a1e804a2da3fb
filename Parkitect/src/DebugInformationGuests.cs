/*
 * Draws a debug window with two guest views picked from a selection grid: how many guests accept
 * each intensity level from 0 to 1, and a list of guests ordered by how long ago they last left an
 * attraction. drawUI reads selectedDebugger on every draw and calls the matching view. Both views
 * rebuild their data from the park's guest list each time and keep nothing between draws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DebugInformationGuests : DebugWindow
{
	/// <summary>
	/// Pairs a guest with its time since last ride so the list can be sorted by that time and still
	/// open the right guest.
	/// </summary>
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
		// Eleven buckets sample intensity in steps of 0.1, so bucket i tests the value i / 10;
		// bucket 3 tests 0.3.
		int bucketCount = 11;
		int[] guestsPerBucket = new int[bucketCount];
		IList<Guest> guests = this.gameController.park.getGuests();
		int totalCount = 0;
		for (int i = 0; i < bucketCount; i++)
		{
			float intensity = (float)i / ((float)bucketCount - 1f);
			for (int j = 0; j < guests.Count; j++)
			{
				// A guest counts in every bucket whose value lies inside its MinIntensity to
				// MaxIntensity range, so a range of 0.2 to 0.5 adds to four buckets, and
				// totalCount sums these hits rather than guests.
				if (guests[j].MinIntensity <= intensity && guests[j].MaxIntensity >= intensity)
				{
					guestsPerBucket[i]++;
					totalCount++;
				}
			}
		}
		for (int k = 0; k < bucketCount; k++)
		{
			// Box width is the bucket's share of all hits times 1000, so 30 of 300 hits gives a
			// 100-pixel box.
			GUILayout.Box((k / 10f).ToString() + ": " + guestsPerBucket[k], GUILayout.Width((float)guestsPerBucket[k] / (float)totalCount * 1000f));
		}
	}

	private void debuggerLongestTimeSinceRide()
	{
		List<LastExperience> lastExperiences = new List<LastExperience>();
		foreach (Guest guest in this.gameController.park.getGuests())
		{
			List<Experience> experiences = guest.experienceLog.getExperiences();
			// Guests with no LeftAttractionExperience fall back to their whole time in the park.
			int timeSinceRide = guest.getTimeSpentInPark();
			// Scans newest first, so the first LeftAttractionExperience found is the latest one.
			for (int experienceIndex = experiences.Count - 1; experienceIndex >= 0; experienceIndex--)
			{
				if (experiences[experienceIndex] is LeftAttractionExperience)
				{
					timeSinceRide = ParkInfo.ParkTime - experiences[experienceIndex].timeStamp;
					break;
				}
			}
			LastExperience lastExperience = default(LastExperience);
			lastExperience.guest = guest;
			lastExperience.timeSince = timeSinceRide;
			LastExperience newEntry = lastExperience;
			lastExperiences.Add(newEntry);
		}
		// Sorts in descending order so the guest who has waited longest comes first.
		lastExperiences.Sort((LastExperience x, LastExperience y) => y.timeSince.CompareTo(x.timeSince));
		GUILayout.BeginVertical(GUILayout.Width(40f));
		{
			foreach (LastExperience entry in lastExperiences)
			{
				if (GUILayout.Button(TextUtility.formatTime(entry.timeSince) + " - " + entry.guest.getName()))
				{
					entry.guest.onOpenInfoWindow();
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
