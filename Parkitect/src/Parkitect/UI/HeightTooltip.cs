/*
 * Tooltip that, while canScale is on, grows in only when the mouse is near its anchor on screen
 * and shrinks away otherwise, pulling its screen offset in with it.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class HeightTooltip : WorldTooltip
    {
        public bool canScale = true;

        private float mouseScale;

        private float offsetDistance;

        protected override void Awake()
        {
            base.Awake();
            this.screenOffset = Vector3.up * 10f;
        }

        protected override void Start()
        {
            base.Start();
            // Captured after base.Start so that later frames can rebuild the offset at this
            // length.
            this.offsetDistance = this.screenOffset.magnitude;
        }

        public void enableButHide()
        {
            // With canScale on, the zero target lets the tooltip grow in once the mouse comes
            // near.
            this.targetScale = Vector3.zero;
            this.showInstantly();
        }

        protected override void LateUpdate()
        {
            if (this.canScale)
            {
                float sqrMagnitude = ((Vector2)(Input.mousePosition - Camera.main.WorldToScreenPoint(worldPosition))).sqrMagnitude;
                // 2500 is 50 squared, so the mouse counts as near within 50 pixels, comparing only
                // x and y.
                if (sqrMagnitude < 2500f)
                {
                    this.mouseScale = 1f;
                }
                else
                {
                    this.mouseScale = 0f;
                }
                // Each frame this moves a fraction of five times the unscaled frame time toward
                // the goal. While the base class is animating, it keeps control of localScale and
                // only targetScale changes.
                this.targetScale = Vector3.Lerp(this.targetScale, Vector3.one * this.mouseScale, Time.unscaledDeltaTime * 5f);
                if (!this.isAnimating)
                {
                    base.transform.localScale = this.targetScale;
                }
                // The 0.01 floor keeps the offset from reaching zero length, which would lose its
                // direction for the next frame's normalized call.
                this.screenOffset = Mathf.Max(0.01f, this.mouseScale) * this.offsetDistance * this.screenOffset.normalized;
            }
            else
            {
                this.targetScale = Vector3.one;
                base.transform.localScale = this.targetScale;
                this.screenOffset = this.offsetDistance * this.screenOffset.normalized;
            }
            base.LateUpdate();
        }
    }
}
