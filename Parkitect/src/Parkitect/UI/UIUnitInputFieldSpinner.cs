/*
 * Drives a parent UIUnitInputField from up and down buttons. A press selects the field and steps
 * once. While the button stays held, Update repeats the step every 0.3 seconds of unscaled time,
 * so it keeps running when game time is scaled or paused. Scroll events are forwarded to the
 * field's own scroll handling.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	public class UIUnitInputFieldSpinner : MonoBehaviour, IScrollHandler
	{
		private const float delayWhileHolding = 0.3f;

		private UIUnitInputField unitInputField;
		private bool holdingUp;
		private bool holdingDown;
		private float remainingDelay = 0;

		private void Awake()
		{
			unitInputField = GetComponentInParent<UIUnitInputField>();
		}

		private void Update()
		{
			if (!holdingUp && !holdingDown)
				return;
			
			remainingDelay -= Time.unscaledDeltaTime;
			if (remainingDelay > 0)
				return;

			// If both buttons are held, the up step wins.
			if (holdingUp)
				triggerUp();
			else
				triggerDown();
		}

		private void triggerUp()
		{
			// Returning before remainingDelay is reset makes Update retry every frame until the
			// field becomes interactable.
			if (!unitInputField.inputField.IsInteractable())
				return;
			
			unitInputField.raiseValue();

			remainingDelay = delayWhileHolding;
		}

		private void triggerDown()
		{
			if (!unitInputField.inputField.IsInteractable())
				return;

			unitInputField.lowerValue();

			remainingDelay = delayWhileHolding;
		}

		public void onUpButtonPointerDown()
		{
			holdingUp = true;
			EventSystem.current.SetSelectedGameObject(unitInputField.gameObject, null);
			triggerUp();
		}

		public void onUpButtonPointerUp()
		{
			holdingUp = false;
		}

		public void onDownButtonPointerDown()
		{
			holdingDown = true;
			EventSystem.current.SetSelectedGameObject(unitInputField.gameObject, null);
			triggerDown();
		} 

		public void onDownButtonPointerUp()
		{
			holdingDown = false;
		}

		public void OnScroll(BaseEventData eventData)
		{
			// The cast throws if the event data is not pointer data.
			OnScroll((PointerEventData) eventData);
		}
		
		public void OnScroll(PointerEventData eventData)
		{
			unitInputField.OnScroll(eventData);
		}
	}
}
