/*
 * Contract for list panel entries that expose their transform and GameObject and can be bound to a
 * list item.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public interface IUIListPanelEntry
	{
		RectTransform rectTransform { get; }

		GameObject gameObject { get; }

		void setObject(object listObject);
	}
}
