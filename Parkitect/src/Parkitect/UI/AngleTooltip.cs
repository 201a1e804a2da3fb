/*
 * Tooltip that shows an angle in degrees and moves a handle image around a circle to point along
 * that angle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class AngleTooltip : WorldTooltip
    {
        [SerializeField]
        private Image handle;

        private float handleRadius;

        protected override void Awake()
        {
            base.Awake();
            this.screenOffset = Vector3.up * 35f;
            // The radius is taken from where the handle sits in the prefab.
            this.handleRadius = this.handle.transform.localPosition.magnitude;
        }

        public void setData(Vector3 worldPosition, float angle)
        {
            // The text shows only the magnitude, so the sign of the angle is visible only through
            // the handle position.
            float angle2 = MathUtility.normalizeAngle180(angle);
            this.setData(worldPosition, Mathf.Abs(angle2) + "°");
            // Converts degrees to radians with a 270 degree offset: angle 0 puts the handle at (0,
            // -r), and angle 90 puts it at (r, 0).
            float a = (angle + 270f) * 0.017453292f;
            float x = this.handleRadius * Mathf.Cos(a);
            float y = this.handleRadius * Mathf.Sin(a);
            this.handle.rectTransform.localPosition = new Vector3(x, y, 0f);
        }
    }
}
