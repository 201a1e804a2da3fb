/*
 * Picks a hair color by choosing one entry with a probability proportional to its weight, then
 * sampling a random point on that entry's gradient.
 */
using System;
using UnityEngine;

public class HairStyleColorPalette : MonoBehaviour {

	[Serializable]
	public class HairStyleColor {
		public Gradient colorGradient;

		[Range(0f,1f)]
		public float probability = 1f;
	}

	public HairStyleColor[] colors;

	public Color getRandomColor(System.Random randomGenerator){

		float sum = 0;
		foreach(HairStyleColor entry in colors){
			sum += entry.probability;
		}

		// Example: weights 1 and 0.5 sum to 1.5; a selector of 1.2 passes the first total of 1 and
		// picks the second entry. colors[0] is the fallback, so the array needs at least one
		// entry.
		float randomSelector = randomGenerator.NextFloat(0,sum);

		HairStyleColor selectedColor = colors[0];
		float sumCounting = 0;
		for(int i=0;i<colors.Length;i++){
			sumCounting += colors[i].probability;
			if(sumCounting >= randomSelector){
				selectedColor = colors[i];
				break;
			}
		}

		return selectedColor.colorGradient.Evaluate(randomGenerator.NextFloat(0f,1f));
	}

}
