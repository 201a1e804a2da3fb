using System;
using UnityEngine;

namespace Caldavo {
	/// <summary>Caldavo's clock: the audio (DSP) time, the time between system updates and the DSP buffer layout</summary>
	public static class MTimer {
		public static int BufferSize;
		public static int BufferCount;

		/// <summary>
		/// A negative value marks that Update has not run yet.
		/// </summary>
		static float _lastUpdate = -1f;

		/// <summary>Audio time now, in seconds</summary>
		public static float Timestamp { get { return (float)AudioSettings.dspTime; } }

		/// <summary>Audio time that passed between the last two updates</summary>
		public static float DeltaTime { get; private set; }

		/// <summary>Date and time for file names</summary>
		public static string DateStamp { get { return DateTime.Now.ToString("yyyyMMdd_HHmmss"); } }

		public static void Update() {
			float now = Timestamp;
			// The first call, or a DSP clock that moved backwards, gives 0 instead of a negative
			// delta.
			DeltaTime = (_lastUpdate < 0f || now < _lastUpdate) ? 0f : now - _lastUpdate;
			_lastUpdate = now;
		}
	}
}
