/*
 * Colors guests by nausea, inverted so a nausea of 1 samples position 0.
 */
using UnityEngine;

public class PersonStatVisualizerNausea : PersonStatVisualizer
{	
	protected override Color getStatColorFor(Person person)
	{		
		return ScriptableSingleton<AssetManager>.Instance.negativeToMediumColorPalette.gradient
			.Evaluate(1f - person.Nausea);
	}
}
