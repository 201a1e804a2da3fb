/*
 * Serializable raw object that holds an array of colors, each saved as red, green and blue only.
 */
using UnityEngine;

public class SerializedColorPalette : SerializedRawObject
{

	[Serialized]
	public Color[] colors;
	
}
