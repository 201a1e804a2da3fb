/*
 * Colors guests by happiness, using the raw value as the gradient position.
 */
using UnityEngine;

public class PersonStatVisualizerHappiness : PersonStatVisualizer
{	
	protected override Color getStatColorFor(Person person)
	{
		return ScriptableSingleton<AssetManager>.Instance.negativeToPositiveColorPalette.gradient
			.Evaluate(person.Happiness);
	}
}
