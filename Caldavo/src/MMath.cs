using UnityEngine;

namespace Caldavo {
	/// <summary>Math helpers in double precision for distances</summary>
	public static class MMath {
		/// <summary>Where value lies between a and b, clamped to 0..1</summary>
		public static float InverseLerp(double value, double a, double b) {
			// Equal ends would divide by zero; below a gives 0, otherwise 1. Example: 15 between
			// 10 and 20 gives 0.5.
			if (a == b) return value < a ? 0f : 1f;
			double t = (value - a) / (b - a);
			return (float)(t < 0d ? 0d : (t > 1d ? 1d : t));
		}

		/// <summary>Clamps to 0..1, logging an error when the value was outside</summary>
		public static float Clamp01LogError(float value) {
			if (value < 0f || value > 1f) {
				Debug.LogError("Caldavo - value " + value + " outside 0..1, clamped");
			}
			return Mathf.Clamp01(value);
		}
	}
}
