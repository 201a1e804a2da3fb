/*
 * Tree-preset list entry. It caches the Toggle on its own GameObject in Awake so DecoGeneratorStep
 * can bind it, and it returns a fixed 1 from getDownscaleObjectRenderBelowSize.
 */
using UnityEngine.UI;

namespace Parkitect.UI {
public class TreeTypeEntry : UIItemEntry {

	public Toggle toggle { get; private set; }

	protected override void Awake()
	{
		base.Awake ();

		toggle = GetComponent<Toggle> ();
	}

	protected override float getDownscaleObjectRenderBelowSize ()
	{
		return 1f;
	}
}
}
