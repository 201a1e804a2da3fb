/*
 * Colors guests by immersion, using the raw value as the gradient position.
 */
using UnityEngine;

public class PersonStatVisualizerImmersion : PersonStatVisualizer
{	
	protected override Color getStatColorFor(Person person)
	{
		return ScriptableSingleton<AssetManager>.Instance.negativeToMediumColorPalette.gradient
			.Evaluate(person.Immersion);
	}
}
