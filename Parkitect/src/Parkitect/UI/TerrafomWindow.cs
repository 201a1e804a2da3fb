/*
 * Trims the terraform window's tabs on load: the land-buying tab is hidden in the scenario editor,
 * and the terraforming and water tabs are hidden when park settings forbid terraforming, except in
 * the editor.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TerrafomWindow : MonoBehaviour
	{
		/**
		 * hides the buy land button if applicable
		 */
		[SerializeField] private UITabbedButtons tabButtons;
		
		[SerializeField] private Button terraformingTabButton;
		[SerializeField] private Button waterToolsTabButton;
		[SerializeField] private Button buyLandTabButton;
		
		void Awake()
		{
			if (GameController.Instance.isInScenarioEditor)
				tabButtons.hideTab(buyLandTabButton);

			// The editor check keeps both tabs usable while editing, whatever the park settings
			// say.
			if (GameController.Instance.park.settings.disallowTerraforming && !GameController.Instance.isInScenarioEditor)
			{
				tabButtons.hideTab(terraformingTabButton);
				tabButtons.hideTab(waterToolsTabButton);
			}
        }
	}
}
