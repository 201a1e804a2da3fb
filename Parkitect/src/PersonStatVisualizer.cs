/*
 * Base for overlays that tint every guest by one stat, with each subclass supplying the color.
 * initialize routes the override materials to the person LOD manager, and Kill clears them. The
 * update coroutine recolors guests in endless passes, and onDestroy strips the tagged material
 * replacement from each person.
 */
using System.Collections;
using UnityEngine;

public abstract class PersonStatVisualizer : StatVisualizer
{
	
	private int propertyColor;
	
	protected override void initialize()
	{
		propertyColor = Shader.PropertyToID("_Color");

		GameController.Instance.park.personLODManager.overridePersonMaterial = material;
		GameController.Instance.park.personLODManager.overridePersonMaterialInstanced = materialInstanced;
	}

	public override IEnumerator update()
	{
		while (true)
		{
			var people = GameController.Instance.park.getPeople();
			for (int i = 0; i < people.Count; i++)
			{
				var person = people[i];
				if (!(person is Guest))
				{
					continue;
				}
				// Yields a frame only after guests who already had the overlay, so the first pass
				// colors everyone at once and later passes spread out one guest per frame.
				if (updateVisualizationFor(person))
				{
					yield return null;
				}
			}
			yield return new WaitForSeconds(1.5f);
		}
	}

	public override void Kill()
	{
		base.Kill();
		GameController.Instance.park.personLODManager.overridePersonMaterial = null;
		GameController.Instance.park.personLODManager.overridePersonMaterialInstanced = null;
	}

	protected override void onDestroy()
	{
		foreach (Person person in GameController.Instance.park.getPeople())
		{
			Utility.destroyMaterialManager(person.transform, visualizerTag, false);
		}
	}

	protected abstract Color getStatColorFor(Person person);

	/// <summary>
	/// On a first visit this adds a MaterialReplacementManager and the tagged replacement, then
	/// writes the stat color into the body property block. Returns whether the replacement already
	/// existed.
	/// </summary>
	private bool updateVisualizationFor(Person person)
	{
		var matManager = person.GetComponent<MaterialReplacementManager>();
		MaterialReplacementManager.ReplacementEntry replacement = null;
		if (matManager != null)
		{
			replacement = matManager.getReplacementEntry(visualizerTag);
		}
		else
		{
			matManager = person.gameObject.AddComponent<MaterialReplacementManager>();
		}
		bool hadReplacement = (replacement != null);
		if (!hadReplacement)
		{
			replacement = matManager.pushReplacementMaterial(material, null, visualizerTag, true);
		}

		person.bodyMaterialProperties.SetColor(propertyColor, this.getStatColorFor(person));
		person.GetComponent<Renderer>().SetPropertyBlock(person.bodyMaterialProperties);

		return hadReplacement;
	}
}
