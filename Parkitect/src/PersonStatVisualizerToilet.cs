/*
 * Colors guests by toilet urgency, inverted so an urgency of 1 samples position 0.
 */
using UnityEngine;

public class PersonStatVisualizerToilet : PersonStatVisualizer
{	
	protected override Color getStatColorFor(Person person)
	{
		return ScriptableSingleton<AssetManager>.Instance.negativeToMediumColorPalette.gradient
			.Evaluate(1f - person.ToiletUrgency);
	}
}
