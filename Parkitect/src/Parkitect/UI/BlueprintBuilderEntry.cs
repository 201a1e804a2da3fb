/*
 * Shows one blueprint file as a list row with its name, an approximate cost prefixed by a tilde,
 * and its preview image. The panel that owns the row can grey it out with setActive. Any reason
 * given then appears in the tooltip that triggerTooltipComplex builds on demand. The preview image
 * is released when the row is destroyed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class BlueprintBuilderEntry : UIListPanelEntry<BlueprintFile>
	{
		[SerializeField]
		private TextMeshProUGUI nameText;
		[SerializeField]
		private TextMeshProUGUI priceText;
		[SerializeField]
		private RawImage blueprintIcon;
		[SerializeField]
		public CanvasGroup canvasGroup;

		private string disableReason;

		public Button button
		{
			get;
			private set;
		}

		/// <summary>
		/// The button is looked up on this same object here, so setActive needs Awake to have run
		/// first.
		/// </summary>
		protected virtual void Awake()
		{
			this.button = base.GetComponent<Button>();
		}

		public override void setObject(BlueprintFile listObject)
		{
			base.setObject(listObject);
			this.nameText.text = this.getObject().blueprintHeader.name;
			this.priceText.text = "~" + TextUtility.formatMoney(this.getObject().blueprintHeader.approximateCost);
			this.blueprintIcon.texture = this.getObject().getPreviewImage();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (this.getObject() != null)
			{
				this.getObject().unloadPreviewImage();
			}
		}

		public void setActive(bool active, string disableReason = null)
		{
			this.button.interactable = active;
			// A disabled row stays visible but is dimmed to 80% opacity.
			this.canvasGroup.alpha = (active ? 1f : 0.8f);
			this.disableReason = disableReason;
		}

		private Transform instantiateTooltip()
		{
			BlueprintInfoTooltip blueprintInfoTooltip = UnityEngine.Object.Instantiate<BlueprintInfoTooltip>(ScriptableSingleton<UIAssetManager>.Instance.blueprintInfoTooltipGO);
			blueprintInfoTooltip.setBlueprintFile(this.getObject());
			if (!string.IsNullOrEmpty(this.disableReason))
			{
				blueprintInfoTooltip.addText(this.disableReason);
			}
			return blueprintInfoTooltip.transform;
		}

		public void triggerTooltipComplex()
		{
			UITooltipController.Instance.showTooltip(new UITooltipController.InstantiateTooltipContent(this.instantiateTooltip), false, 4f);
		}
	}
}
