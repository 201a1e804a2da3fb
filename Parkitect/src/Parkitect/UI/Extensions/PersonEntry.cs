/*
 * Binds one person to a list row. The name is pushed by the person's name and favourite events,
 * while the status text is polled every frame. unbind removes exactly the two handlers that
 * setObject adds, so each bind has to be followed by an unbind before the row takes another
 * person.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace Parkitect.UI.Extensions
{
	public abstract class PersonEntry<T> : UIListPanelEntry<T> where T : Person
	{
		[SerializeField]
		protected TextMeshProUGUI nameText;
		[SerializeField]
		protected TextMeshProUGUI statusText;

		public override void setObject(T listObject)
		{
			base.setObject(listObject);

			updateNameUI(listObject);
			updateStatusUI();

			listObject.OnNameChanged += updateNameUI;
			listObject.OnIsFavoriteChanged += updateNameUI;
		}

		protected override void unbind()
		{
			base.unbind();

			entryObject.OnNameChanged -= updateNameUI;
			entryObject.OnIsFavoriteChanged -= updateNameUI;
		}

		protected virtual void Update()
		{
			if (entryObject != null)
			{
				updateStatusUI();
			}
		}

		private void updateStatusUI()
		{
			var status = entryObject.getStatus().text;

			// An empty status leaves the previous text in place.
			if (status.Length > 0 && statusText != null)
			{
				statusText.text = status;
			}
		}

		protected virtual void updateNameUI(Person person)
		{
			nameText.text = person.getNameForUI();
		}

		public void onClicked()
		{
			entryObject.onOpenInfoWindow();
		}

		public void onFocusCameraClicked()
		{
			GameController.Instance.cameraController.lockOnto(entryObject.gameObject);
		}

		public void pickUp()
		{
			PersonPickUpTool.Instance.pickUpPerson(entryObject);
		}
	}
}
