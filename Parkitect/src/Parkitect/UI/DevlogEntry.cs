/*
 * Serializable data for one devlog entry: its scenario, date text, description, and an optional
 * picture or video.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

namespace Parkitect.UI
{
	[Serializable]
	public class DevlogEntry
	{
		[ScenarioGUIDProperty]
		public string scenarioGUID;

		public string date;

		[Multiline]
		public string description;

		public VideoClip videoClip;

		public Sprite picture;
	}
}
