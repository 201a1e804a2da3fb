/*
 * Limits UI raycast hits to a circle of radius circleSize, measured in local units from the
 * RectTransform's pivot.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class CircularRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
	{
		public float circleSize;

		public bool IsRaycastLocationValid( Vector2 sp, Camera eventCamera )
		{
			RectTransform rectTransform = (RectTransform) this.transform;

			Vector2 local;
			// For example, with circleSize 50, the local point (30, 40) has magnitude 50 and is
			// accepted, while (40, 40) is rejected.
			RectTransformUtility.ScreenPointToLocalPointInRectangle( rectTransform, sp, eventCamera, out local );

			return local.magnitude <= circleSize;
		}
	}
}
