/*
 * Serializable list of color palettes for a train's cars.
 */
using System.Collections.Generic;

public class SerializedTrainColors : SerializedRawObject {

	[Serialized]
	public List<SerializedColorPalette> carColorPalettes = new List<SerializedColorPalette>();

}
