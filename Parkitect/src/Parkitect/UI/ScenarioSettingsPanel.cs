/*
 * Edits the current park's scenario settings. Start copies money, land tile price, height
 * restriction, description and the rule flags from GameController's park into the fields. Each
 * public setter is bound to a field or toggle in the inspector and writes one value straight back.
 * GameController.Instance and its park must exist whenever the panel starts or a setter runs.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Parkitect.UI
{
	public class ScenarioSettingsPanel : MonoBehaviour
	{
		[SerializeField]
		private UIUnitInputField moneyText;

		[SerializeField]
		private Toggle loansEnabledToggle;

		/* land tile change */
		[SerializeField]
		private UIUnitInputField landTilePriceText;

		[SerializeField]
		private Toggle disallowTerraformingToggle;

		[SerializeField]
		private UIUnitInputField globalHeightRestriction;
		
		[SerializeField]
		private Toggle cantChangeParkEntranceFeeToggle;

		[SerializeField]
		private Toggle freeRideEntranceFeeToggle;

		[SerializeField]
		private Toggle freeShopProductsToggle;

		[SerializeField]
		private TMPro.TMP_InputField descriptionInputField;

		void Start()
		{
			moneyText.setValue(GameController.Instance.park.parkInfo.money);
			// Changing isOn fires the toggle's change event when the value differs, so the bound
			// setter writes the same value back.
			loansEnabledToggle.isOn = GameController.Instance.park.settings.loansEnabled;

			// A null description leaves the input's existing text in place.
			if (GameController.Instance.park.scenario.description != null)
			{
				descriptionInputField.text = GameController.Instance.park.scenario.description;
			}

			landTilePriceText.setValue(GameController.Instance.park.parkInfo.landTilePrice);

			globalHeightRestriction.setValue(GameController.Instance.park.settings.globalHeightRestriction);
			disallowTerraformingToggle.isOn = GameController.Instance.park.settings.disallowTerraforming;
			cantChangeParkEntranceFeeToggle.isOn = GameController.Instance.park.settings.cantChangeParkEntranceFee;
			freeRideEntranceFeeToggle.isOn = GameController.Instance.park.settings.freeRideEntranceFees;
			freeShopProductsToggle.isOn = GameController.Instance.park.settings.freeShopProducts;
		}

		public void setLoansEnabled(bool enabled)
		{
			GameController.Instance.park.settings.loansEnabled = enabled;
		}

		public void setMoney(float value)
		{
			// Money goes through parkInfo.setMoney, whereas the land tile price below is assigned
			// directly.
			GameController.Instance.park.parkInfo.setMoney(value);
		}

		public void setLandTilePrice(float value){
			GameController.Instance.park.parkInfo.landTilePrice = value;
		}

		public void setDisallowTerraforming(bool value)
		{
			GameController.Instance.park.settings.disallowTerraforming = value;
		}

		public void setGlobalHeightRestriction(int value)
		{
			GameController.Instance.park.settings.globalHeightRestriction = value;
		}

		public void setCantChangeParkEntranceFee(bool value)
		{
			GameController.Instance.park.settings.cantChangeParkEntranceFee = value;
		}

		public void setFreeRideEntranceFee(bool value)
		{
			GameController.Instance.park.settings.freeRideEntranceFees = value;
		}

		public void setFreeShopProducts(bool value)
		{
			GameController.Instance.park.settings.freeShopProducts = value;
		}

		public void onScenarioDescriptionChanged(string value){
			GameController.Instance.park.scenario.description = value;
		}
	}
}
