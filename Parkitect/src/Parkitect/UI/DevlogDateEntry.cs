/*
 * One row in the devlog date list, labelled with its scenario's name. The row can only be selected
 * once that scenario is fully completed. Turning its toggle on asks the owning DevlogWindow to
 * show the entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class DevlogDateEntry : MonoBehaviour
	{
		public Toggle toggle;

		[SerializeField]
		private TextMeshProUGUI nameText;

		private DevlogWindow devlogWindow;

		private DevlogEntry devlogEntry;

		public void setDevlogEntry(DevlogWindow devlogWindow, DevlogEntry devlogEntry)
		{
			this.devlogWindow = devlogWindow;
			this.devlogEntry = devlogEntry;
			nameText.text = CampaignProgress.getScenarioFile(devlogEntry.scenarioGUID).getName();
			// The toggle is only ever disabled here, never re-enabled.
			if (!CampaignProgress.Instance.isScenarioFullyCompleted(devlogEntry.scenarioGUID))
			{
				toggle.interactable = false;
			}
		}

		public void onToggleChanged(bool enabled)
		{
			if (enabled)
			{
				devlogWindow.setActiveEntry(devlogEntry);
			}
		}
	}
}
