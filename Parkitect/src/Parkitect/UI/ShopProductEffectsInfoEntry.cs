/*
 * Describes one product in a tooltip: its name, a rendered preview, the summed stat effects of its
 * ingredients, the number of ingredient crates, whether it leaves trash, and hot or cold
 * preference icons. setProduct fills everything and requests a preview render. The resulting
 * texture arrives through onItemRendered and is applied only if it belongs to this entry's
 * product.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace Parkitect.UI
{
	public class ShopProductEffectsInfoEntry : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI nameText = null;
        [SerializeField]
        private Transform effectsListContent = null;
        [SerializeField]
        private RawImage rawImage = null;
        [SerializeField]
        private TextMeshProUGUI resourceCratesCountText = null;
        [SerializeField]
        private Image trashIcon = null;
		[SerializeField]
		private Image preferenceHighTemperatureIcon = null;
		[SerializeField]
		private Image preferenceLowTemperatureIcon = null;

		[SerializeField]
		private RectTransform additionalInfoPanel = null;
		
		private Product product;

		public void setProduct(Product product)
		{
			this.product = product;

			nameText.text = product.getName();
		    
            renderItemEntry(true);

			Ingredient[] ingredients = null;
			bool needsTrash = false;
			if (product is ConsumableProduct)
			{
				ConsumableProduct cProduct = product as ConsumableProduct;
				ingredients = cProduct.ingredients;
				// Trash and temperature preference exist only for consumables; other products hide
				// both temperature icons.
				needsTrash = cProduct.trash != null;

				preferenceHighTemperatureIcon.gameObject.SetActive(cProduct.temperaturePreference == TemperaturePreference.HOT);
				preferenceLowTemperatureIcon.gameObject.SetActive(cProduct.temperaturePreference == TemperaturePreference.COLD);
			}
			else
			{
				preferenceHighTemperatureIcon.gameObject.SetActive(false);
				preferenceLowTemperatureIcon.gameObject.SetActive(false);
			}
			
			// Ongoing effect products supply ingredients as well; products of neither kind leave
			// ingredients null and hide the whole additional info panel.
			if (product is OngoingEffectProduct)
			{
				ingredients = (product as OngoingEffectProduct).ingredients;
			}

			if (ingredients != null)
			{
				// Effects are summed per stat across all ingredients, e.g. two ingredients giving
				// Hunger -10 and -5 produce one Hunger entry of -15.
				Dictionary<ConsumableEffect.AffectedStat, float> effects = new Dictionary<ConsumableEffect.AffectedStat, float>();
				foreach (Ingredient ingredient in ingredients)
				{
					foreach (ConsumableEffect effect in ingredient.resource.effects)
					{
						float value;
						// TryGetValue leaves value at 0 for a stat not seen yet, so the first
						// effect for a stat starts the sum.
						effects.TryGetValue(effect.affectedStat, out value);
						value += effect.amount;
						effects[effect.affectedStat] = value;
					}
				}

				foreach (ConsumableEffect.AffectedStat stat in effects.Keys)
				{
					string effectString = string.Empty;
					bool isGood = false;

					// Only happiness is marked as a good effect; stats without a label here are
					// skipped and get no entry.
					switch (stat)
					{
						case ConsumableEffect.AffectedStat.HAPPINESS:
							effectString = I18N.GetString("Happiness");
							isGood = true;
							break;
						case ConsumableEffect.AffectedStat.HUNGER:
							effectString = I18N.GetString("Hunger");
							break;
						case ConsumableEffect.AffectedStat.THIRST:
							effectString = I18N.GetString("Thirst");
							break;
						case ConsumableEffect.AffectedStat.TIREDNESS:
							effectString = I18N.GetString("Tiredness");
							break;
						default:
							continue;

					}

					var productEffectEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.productEffectEntryGO, effectsListContent, false);
					productEffectEntry.setData(effectString, isGood, effects[stat]);
				}
				// The crate count is the number of ingredients, not the sum of their amounts.
				resourceCratesCountText.text = ingredients.Length.ToString();
				trashIcon.gameObject.SetActive(needsTrash);
			}
			else
			{
				additionalInfoPanel.gameObject.SetActive(false);
			}
		}
		
		protected void onItemRendered(GameObject prefab, Texture texture)
		{
			// The texture is applied only when the rendered prefab's reference name matches this
			// product, so a result for a different product leaves the image unchanged.
			if(rawImage != null && prefab.GetComponentInChildren<SerializedMonoBehaviour>().getReferenceName() == product.getReferenceName())
			{
				rawImage.texture = texture;
			}
		}

        protected virtual void renderItemEntry(bool cache)
        {
			if(rawImage == null)
				return;
            
            // The loading texture shows until onItemRendered replaces it; cache is passed straight
            // through to the renderer.
            rawImage.texture = ScriptableSingleton<UIAssetManager>.Instance.loadingTexture;
			PreviewRenderer.Instance.render(product.gameObject, onItemRendered, cache);
        }
	}
}
