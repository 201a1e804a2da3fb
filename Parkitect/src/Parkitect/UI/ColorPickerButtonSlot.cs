/*
 * Lets palette swatches be dragged onto one another to swap colours, or copy one when Left Shift
 * is held. Each slot finds its owning ColorPickerButton in its parents and reads and writes
 * colours through that button's indexer, so drops work between different buttons and raise their
 * change events. During a drag, a floating dragBox copy of the swatch follows the mouse above the
 * UI.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ColorPickerButtonSlot : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IDropHandler, IEventSystemHandler
	{
		[SerializeField]
		private RectTransform dragBox;

		private ColorPickerButton button;

		public int index
		{
			get;
			set;
		}

		private void Start()
		{
			button = base.gameObject.GetComponentInParent<ColorPickerButton>();
			dragBox.gameObject.SetActive(false);
		}

		private void OnDestroy()
		{
			// While a drag is running, dragBox is parented under the UI root rather than this
			// slot, so it has to be destroyed separately.
			if (dragBox && dragBox.gameObject.activeSelf)
			{
				Object.Destroy(dragBox.gameObject);
			}
		}

		private void OnDisable()
		{
			if (dragBox && dragBox.gameObject.activeSelf)
			{
				dragBox.gameObject.SetActive(false);
			}
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (!(dragBox == null))
			{
				dragBox.gameObject.SetActive(true);
				dragBox.GetComponent<Image>().color = GetComponent<Image>().color;
				// Reparented to the UI windows root and moved last so it draws above every window
				// while dragged.
				dragBox.SetParent(UIWindowsController.Instance.rectTransform);
				dragBox.SetAsLastSibling();
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (!(dragBox == null))
			{
				dragBox.SetParent(base.transform);
				dragBox.gameObject.SetActive(false);
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (dragBox)
			{
				dragBox.position = Input.mousePosition;
			}
		}

		public void OnDrop(PointerEventData eventData)
		{
			if (!(dragBox == null) && !(eventData.pointerDrag == null))
			{
				ColorPickerButtonSlot draggedSlot = eventData.pointerDrag.GetComponent<ColorPickerButtonSlot>();
				if (!(draggedSlot == null))
				{
					// The dragged colour is read before anything is written, so the swap still
					// works after the dragged slot is overwritten.
					Color color = draggedSlot.button[draggedSlot.index];
					// Without Left Shift the two colours swap; with it, the target only receives
					// the dragged colour.
					if (!Input.GetKey(KeyCode.LeftShift))
					{
						draggedSlot.button[draggedSlot.index] = button[index];
					}
					button[index] = color;
				}
			}
		}
	}
}
