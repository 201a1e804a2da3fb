/*
 * Main info tab of a shop window: a status badge, optional entrance fee controls, a cleaning
 * button and panels supplied by the shop itself. setObject wires everything and subscribes to
 * state, shopkeeper and stock events so the badge stays current, and onWindowClose removes the
 * same handlers. The remaining public methods are button and input callbacks that act on the shown
 * shop.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ShopInfoTab : ObjectInfoTab<Shop>
    {
		[SerializeField]
		private RectTransform entranceFeePanel = null;

		[SerializeField]
		private UIUnitInputField entranceFeeInput = null;

		[SerializeField]
		private Toggle syncedPriceToggle = null;

		[SerializeField]
		private ShopStatusToggles shopStatusToggles = null;

		[SerializeField]
		private TextMeshProUGUI statusText = null;

		[SerializeField]
		private Image statusBackground = null;

		[SerializeField]
		private RectTransform content = null;

		[SerializeField]
		private JobStatusButton cleanButton = null;

		public override void setObject(Shop shop)
		{
			base.setObject(shop);

			shopStatusToggles.setShop(shop);

		    // The fee controls apply only to admission shops that charge an entrance price; for
		    // any other shop the whole panel is hidden.
		    if (shop is AdmissionShop admissionShop && admissionShop.hasEntrancePrice)
			{
				entranceFeeInput.setValue(admissionShop.getPrice());
				syncedPriceToggle.isOn = ((AdmissionShopSettings)admissionShop.getSettings()).synchronizedPrice;
			}
			else
				entranceFeePanel.gameObject.SetActive(false);

			// Drawn once here so the badge is correct before any event fires.
			updateStatusUI();
			
			shop.OnStateChanged.mainThreadEvent += updateStatusUI;

			ProductShop productShop = shop as ProductShop;
			if (productShop != null)
			{
                productShop.OnShopkeeperChanged.mainThreadEvent += updateStatusUI;
                productShop.OnOutOfResourcesChanged += updateStatusUI;
			}

			// Each extra panel is moved into the content area, and every ObjectInfoTab<Shop>
			// inside it, inactive ones included, is bound to this shop.
			foreach (RectTransform panel in shop.getInfoUIPanels())
			{
				panel.transform.SetParent(content, false);

				ObjectInfoTab<Shop>[] shopModuleUis = panel.GetComponentsInChildren<ObjectInfoTab<Shop>>(true);
				foreach (ObjectInfoTab<Shop> shopModuleUi in shopModuleUis)
				{
					shopModuleUi.setObject(shop);
				}
			}

			cleanButton.gameObject.SetActive(shop.canBeCleaned);
			if (shop.canBeCleaned)
			{
				// The button follows new cleaning jobs through the event and starts from whatever
				// job getCleaningJob returns now.
				shop.OnCleanShopJobStarted.mainThreadEvent += cleanButton.setJob;
				cleanButton.setJob(shop.getCleaningJob());
			}
		}

		protected override void onWindowClose(UIWindowFrame window)
		{
            base.onWindowClose(window);
            
			getObject().OnStateChanged.mainThreadEvent -= updateStatusUI;

			ProductShop productShop = getObject() as ProductShop;
			if (productShop != null)
			{
                productShop.OnShopkeeperChanged.mainThreadEvent -= updateStatusUI;
                productShop.OnOutOfResourcesChanged -= updateStatusUI;
			}
			
			// Runs for every shop, including ones that cannot be cleaned and never subscribed;
			// removing a handler that was never added has no effect.
			getObject().OnCleanShopJobStarted.mainThreadEvent -= cleanButton.setJob;
		}

		/// <summary>
		/// An open shop is shown as good unless it is a product shop that is out of stock, or one
		/// that needs a shopkeeper and has none; out of stock is checked first.
		/// </summary>
		private void updateStatusUI()
		{
			if (getObject().opened)
			{
				statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusGood;
				statusText.text = I18N.GetString("Open");

				ProductShop productShop = getObject() as ProductShop;
				if (productShop != null)
				{
					if (productShop.isOutOfResources)
					{
						statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
						statusText.text = I18N.GetString("Out of stock");
					}
					else if (productShop.requiresShopkeeper && productShop.shopkeeper == null)
					{
						statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
						statusText.text = I18N.GetString("No Shopkeeper");
					}
				}
			}
			else
			{
				statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
				statusText.text = I18N.GetString("Closed");
			}
		}

		public void demolish(RectTransform buttonRectTransform)
		{
			// The shop is destructed only after the player confirms, and the removal check runs at
			// that moment rather than when the button is pressed.
			ConfirmationBubble.launch(buttonRectTransform, delegate
			{
				if (getObject().canBeDestroyedByPlayer())
				{
					getObject().destruct();
				}
				else
				{
					ErrorMessageController.showErrorMessage(GlobalStrings.OBJECT_CANT_REMOVE);
				}
			});
		}

		public void focusCamera()
		{
			GameController.Instance.cameraController.panTo(getObject().transform.position);
		}

        public void clean()
        {
			getObject().triggerClean();
        }

		public void onEntranceFeeChanged(float entranceFee)
		{
			AdmissionShop admissionShop = getObject() as AdmissionShop;

			if (admissionShop != null)
				admissionShop.setPrice(entranceFee);
		}

		public void onSyncPrice(bool on)
		{
			AdmissionShop admissionShop = getObject() as AdmissionShop;

			if (admissionShop != null)
			{
				AdmissionShopSettings settings = ((AdmissionShopSettings)admissionShop.getSettings());
				settings.synchronizedPrice = on;
				// Turning sync on pushes this shop's current price to the park; turning it off
				// only clears the flag.
				if (on) GameController.Instance.park.setSynchronizedAdmissionPrice(admissionShop, settings.price);
			}
		}
	}
}
