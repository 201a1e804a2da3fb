using UnityEngine;
using Caldavo.Extended;

namespace Caldavo
{
	public static class HandleExtension
	{
		//Controlling Instance in general
		internal static void SetInstance(this MHandle handle, MInstance inst)
		{
			if (handle == null)
			{
				return;
			}

			// inst is stored as given, so passing null clears the handle's instance.
			handle._instance = inst;
		}

		//Adding instance to the handle!
		public static void MergeHandle(this MHandle handle, MHandle input)
		{
			if (handle == null || !handle.HasInstance || input == null || !input.HasInstance)
			{
				return;
			}

			// input's instance is merged into this handle's; input keeps its own reference.
			handle._instance.MergeInstance(input._instance, false);
		}

		//Seeking inside an instance
		public static void SeekTo(this MHandle handle, float seekPosition)
		{
			if (handle == null || !handle.HasInstance)
			{
				return;
			}
			handle._instance.PlaybackPosition = seekPosition;
		}

		/// <summary>
		/// Sets the distance in the surround mode - distance is given in meters.
		/// </summary>
		public static void SetDistance(this MHandle handle, double distance)
		{
			if (handle == null || !handle.HasInstance)
			{
				return;
			}
			handle._instance.SetDistance(distance);
		}
	}
}
