using UnityEngine;

//Handles distance attenuation - volume falloff in 3d space
namespace Caldavo
{
	public class MAttenuation
	{
		/// <summary>
		/// Static, so one factor is shared program-wide rather than per instance.
		/// </summary>
		public static float RolloffFactor = 1f;

		public enum Rolloff
		{
			Linear,
			Logarithmic,
			Custom,
			DInverse,
			DLinear,
			DExponential
		}
	}
}
