using System;
using UnityEngine;

namespace Caldavo {
	/// <summary>Shared Caldavo helpers: decibel and semitone conversion, easing, and the enums of playback behaviour</summary>
	public static class MUtil {
		public enum EasingCurve {
			linear,
			Sine,
			easeOutSine
		}

		public enum StopMode {
			all,
			oldest,
			youngest
		}

		public enum VoiceLimitBehaviour {
			None,
			IgnoreNew,
			StopOldest,
			VirtualizeOldest,
			VirtualizeNew
		}

		public enum VirtualizationBehaviour {
			None,
			StopIfNotLooping,
			Stop,
			Virtualize
		}

		public static readonly Vector3 VectorZero = new Vector3(0f, 0f, 0f);

		/// <summary>Decibels to a linear factor; -80 dB and below is silence</summary>
		public static float DecibelToLinear(float db) {
			// Example: -6 dB gives about 0.501, and -20 dB gives 0.1.
			if (db <= -80f) return 0f;
			return Mathf.Pow(10f, db / 20f);
		}

		/// <summary>Semitones to a pitch factor</summary>
		public static float St2pitch(float semitones) {
			// 12 semitones give 2, and -12 give 0.5.
			return Mathf.Pow(2f, semitones / 12f);
		}

		/// <summary>Eased value between from and to at t (0..1)</summary>
		public static double Ease(EasingCurve curve, double t, double from, double to) {
			// Out-of-range t is clamped, so the result is from or to, never beyond.
			t = t < 0d ? 0d : (t > 1d ? 1d : t);
			switch (curve) {
				case EasingCurve.Sine:
					// Sine eases both ends, while easeOutSine starts fast: at t 0.5 it is about
					// 0.707.
					t = 0.5d - 0.5d * Math.Cos(t * Math.PI);
					break;
				case EasingCurve.easeOutSine:
					t = Math.Sin(t * Math.PI * 0.5d);
					break;
			}
			return from + (to - from) * t;
		}

		/// <summary>A GameObject that survives scene loads, for Caldavo's own systems</summary>
		public static GameObject SpawnStaticGameObject(string name) {
			GameObject go = new GameObject(name);
			UnityEngine.Object.DontDestroyOnLoad(go);
			return go;
		}
	}
}
