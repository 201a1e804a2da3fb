/*
 * One shop row in a list, showing the name, the status toggles and a status line whose content
 * depends on the chosen sort. setObject binds the shop and refreshes on satisfaction changes,
 * unbind drops that subscription, and setSort switches what the status line shows.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class ShopListEntry : UIListPanelEntry<Shop>
	{
		[SerializeField]
		private TextMeshProUGUI shopNameText = null;
		[SerializeField]
		private ShopStatusToggles shopStatusToggles = null;
		[SerializeField]
		private TextMeshProUGUI statusText = null;

		/// <summary>
		/// Alphabetical sorting shows no status line; each other mode shows the figure that is
		/// being sorted by.
		/// </summary>
		public enum Sort
		{
			ALPHABETICAL,
			PROFIT_LAST_MONTH,
			PROFIT_TOTAL,
			SATISFACTION
		}
		private Sort sort = Sort.ALPHABETICAL;

		public override void setObject(Shop listObject)
		{
			base.setObject(listObject);
			
			shopStatusToggles.setShop(listObject);

			updateStatusUI();

			listObject.OnSatisfactionRateChanged.mainThreadEvent += updateStatusUI;

			shopNameText.text = getObject().getCustomizedName();
		}

		protected override void unbind()
		{
			base.unbind();

			entryObject.OnSatisfactionRateChanged.mainThreadEvent -= updateStatusUI;
		}

		public void onClicked()
		{
			getObject().onOpenInfoWindow();
		}

		public void onFocusCameraClicked()
		{
			GameController.Instance.cameraController.panTo(getObject().transform.position);
		}

		private void updateStatusUI()
		{
			// Reactivated first because the alphabetical case hides it.
			statusText.gameObject.SetActive(true);

			if (sort == Sort.PROFIT_LAST_MONTH)
			{
				statusText.text = I18N.GetString("Profit last month: {0}", TextUtility.formatMoney(getObject().getProfitLastMonth()));
			}
			else if (sort == Sort.PROFIT_TOTAL)
			{
				statusText.text = I18N.GetString("Total Profit: {0}", TextUtility.formatMoney(getObject().getTotalProfit()));
			}
			else if (sort == Sort.SATISFACTION)
			{
				statusText.text = I18N.GetString("Satisfaction: {0}", TextUtility.formatPercentage(getObject().getSatisfactionRate(), 0));
			}
			else
			{
				statusText.gameObject.SetActive(false);
			}
		}

		public void setSort(Sort sort)
		{
			// A new sort redraws at once; otherwise the line would change only on the next
			// satisfaction event.
			if (this.sort == sort)
				return;

			this.sort = sort;

			updateStatusUI();
		}
	}
}
