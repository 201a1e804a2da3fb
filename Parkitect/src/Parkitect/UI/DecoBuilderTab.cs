/*
 * Fills the deco builder tab with every available deco that the theme filters do not hide. The tab
 * stays minimized while a builder is active or the object pipette is in use.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class DecoBuilderTab : ThemedBuilderTab
	{
	    [SerializeField] private ObjectPipetteButton objectPipetteButton;

		protected override void Awake()
		{
		    base.Awake();
		    
		    minimizeWithActiveBuilder = true;
		}

		protected override void addItems ()
		{
			foreach (Deco deco in AssetManager.Instance.getDecoObjects())
			{
				if (deco.isAvailable() && !themeFiltersBar.isFilteredOut(deco))
				{
					addItem(deco);
				}
			}
		}

		protected override bool shouldBeMinimized()
		{
			return base.shouldBeMinimized() || objectPipetteButton.isInUse();
		}
	}
}
