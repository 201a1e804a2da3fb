/*
 * Turns a link in an attraction's info text into a close button: clicking the link with the
 * close-action id sets the attraction to closed. Every click, whether or not it hits a link, is
 * then passed on to the parent's handlers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using TMPro;

namespace Parkitect.UI
{
	public class CloseAttractionInfoPanel : UIBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
	{
		public TMP_Text infoText;

		[NonSerialized]
		public Attraction attraction;

		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{
			int linkIndex = TMP_TextUtilities.FindIntersectingLink(this.infoText, Input.mousePosition, eventData.pressEventCamera);
			// A negative index means the pointer is not over any link.
			if(linkIndex >= 0)
			{
				TMP_LinkInfo linkInfo = this.infoText.textInfo.linkInfo[linkIndex];
				string linkId = linkInfo.GetLinkID();
				if(this.attraction != null && linkId == "action_close_attraction")
				{
					this.attraction.setState(Attraction.State.CLOSED);
				}
			}

			// The click is re-sent from the parent so enclosing handlers still receive it after
			// this object has taken it.
			ExecuteEvents.ExecuteHierarchy(this.transform.parent.gameObject, eventData, ExecuteEvents.pointerClickHandler);
		}

		public void OnPointerDown (PointerEventData eventData)
		{
		}

		public void OnPointerUp (PointerEventData eventData)
		{
		}
	}
}
