/*
 * World-space text label with a second text field that fades from transparent to opaque over about
 * one second of unscaled time, starting when the object wakes.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class CoasterStatLabel : UIWorldSpaceText
    {
        public TextMeshProUGUI secondaryText;

        protected override void Awake()
        {
            base.Awake();
            base.StartCoroutine(this.animateFadeIn());
        }

        private IEnumerator animateFadeIn()
        {
            float t = 0f;
            while (t < 1f)
            {
                // Clamping makes the last step land exactly on full alpha.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
                this.canvasGroup.alpha = Mathf.Lerp(0f, 1f, t);
                yield return null;
            }
            yield break;
        }
    }
}
