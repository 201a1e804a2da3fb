/*
 * Toggle with two extra click events. When a listener exists, a left click on an already-on toggle
 * raises OnConfirmClick instead of the normal toggle handling. Any click that actually flips the
 * value raises OnHasBeenChangedThroughClick. setAvailability greys out an option and passes the
 * reasons it is unavailable to the tooltip.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TrackBuilderToggle : Toggle
	{
		public delegate void OnConfirmClickHandler();

		public event OnConfirmClickHandler OnConfirmClick;

		public delegate void OnHasBeenChangedThroughClickHandler();

		//for our version we want to also listen if a toggle click has changed the value at all
		public event OnHasBeenChangedThroughClickHandler OnHasBeenChangedThroughClick;

		private TrackBuilderTooltip tooltip;


		protected override void Awake()
		{
			base.Awake();
			this.tooltip = GetComponent<TrackBuilderTooltip>();
		}

		public override void OnPointerClick(PointerEventData eventData)
		{
			bool before = this.isOn;

			if (eventData.button == PointerEventData.InputButton.Left && this.isOn && this.OnConfirmClick != null)
			{
				this.OnConfirmClick();

				// Returning skips the base click handling, so a confirm click leaves isOn
				// unchanged.
				return;
			}

			base.OnPointerClick(eventData);

			if (this.isOn != before)
			{
				if (this.OnHasBeenChangedThroughClick != null)
				{
					this.OnHasBeenChangedThroughClick();
				}
			}
		}

		public void hideState()
		{
			// Hides the checkmark graphic through its alpha without touching isOn.
			this.graphic.canvasRenderer.SetAlpha(0);
		}

		public void setAvailability(TrackOptionAvailability availability, bool setOffIfUnavailable = true)
		{
			// The global restriction flag makes every option clickable whatever availability says.
			this.interactable = availability.isAvailable || Global.NO_TRACKBUILDER_RESTRICTIONS;
			if (setOffIfUnavailable)
			{
				// Only switches off; an unavailable toggle that was already off stays off, and an
				// available one keeps its state.
				this.isOn = this.isOn && this.interactable;
			}

			if (this.tooltip != null)
			{
				this.tooltip.cantBuildReasons = availability.getNotAvailableReasons();
			}
		}
	}
}
