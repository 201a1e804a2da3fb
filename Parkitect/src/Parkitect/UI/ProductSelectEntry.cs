/*
 * One toggle row in a product picker: setProduct sets the label and the starting toggle state, and
 * select forwards each toggle change to OnProductSelect with the stored product, doing nothing
 * when no handler is attached.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ProductSelectEntry : MonoBehaviour
	{
		private Product product;

		[SerializeField]
		private Toggle toggle = null;

		[SerializeField]
		private TextMeshProUGUI text = null;

		public delegate void OnProductSelectHandler(Product product, bool selected);
		public OnProductSelectHandler OnProductSelect;

		public void setProduct(Product product, bool isSelected)
		{
			this.product = product;
			toggle.isOn = isSelected;
			text.text = product.getName();
		}

		public void select(bool isOn)
		{
			if (OnProductSelect == null) return;
			
			OnProductSelect(product, isOn);
		}
	}
}
