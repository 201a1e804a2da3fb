using System;
using UnityEngine;

/// <summary>
/// Parallel arrays: probabilitySums must be ascending and as long as names. Empty arrays make
/// getMaxProbabilityValue throw.
/// </summary>
public class NameList : ScriptableObject {
	[SerializeField] private string[] names;
	[SerializeField] private float[] probabilitySums;

	public void setValues(string[] names, float[] probabilitySums) {
		this.names = names;
		this.probabilitySums = probabilitySums;
	}

	public string getRandom() {
		return getName(UnityEngine.Random.Range(0f, getMaxProbabilityValue()));
	}

	public string getName(float probabilityValue) {
		// For example, with sums {1, 3, 6} and value 2, BinarySearch gives ~1. Then ~index-1 is 0,
		// so names[0] is returned.
		int index = Array.BinarySearch(probabilitySums, probabilityValue);
		if (index < 0) {
			//did not find an exact match for the random value, so use the bitwise complement of index-1 which is the names which the value lies in between
			index = ~index-1;
		}
		// A value below the first sum comes out as -1 and is clamped to the first name.
		if (index < 0) {
			index = 0;
		}
		return names[index];
	}

	public float getMaxProbabilityValue() {
		return probabilitySums[probabilitySums.Length-1];
	}
}
