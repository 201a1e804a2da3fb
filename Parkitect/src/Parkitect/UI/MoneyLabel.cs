/*
 * Floating money text, shown over a world point or at a screen point, that slides up for gains or
 * down for losses and then fades and destroys itself. Its state lives in a
 * MoneyLabelMerger.MoneyLabel struct, which the properties read and write in place. The object
 * starts inactive until floatAwayFast, floatAwaySlow or setMoney turns it on. Once Start has
 * parented it to the overlay, each LateUpdate places it from the struct's positions plus
 * screenOffset, which the animation coroutines move.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class MoneyLabel : MonoBehaviour
    {
        public MoneyLabelMerger.MoneyLabel label;

        [SerializeField]
        private TextMeshProUGUI moneyText;

        [SerializeField]
        private TextMeshProUGUI additionalText;

        [SerializeField]
        private Color positiveColor;

        [SerializeField]
        private Color negativeColor;

        private CanvasGroup canvasGroup;

        private RectTransform rectTransform;

        /// <summary>
        /// Each property writes straight into the fields of the label struct field, so changes
        /// persist and updatePosition reads the offsets the animations set.
        /// </summary>
        public bool useWorldPosition
        {
            get
            {
                return this.label.useWorldPosition;
            }
            set
            {
                this.label.useWorldPosition = value;
            }
        }

        public Vector3 screenOffset
        {
            get
            {
                return this.label.screenOffset;
            }
            set
            {
                this.label.screenOffset = value;
            }
        }

        public Vector3 worldPosition
        {
            get
            {
                return this.label.worldPosition;
            }
            set
            {
                this.label.worldPosition = value;
            }
        }

        public Vector3 screenPosition
        {
            get
            {
                return this.label.screenPosition;
            }
            set
            {
                this.label.screenPosition = value;
            }
        }

        public float money
        {
            get
            {
                return this.label.money;
            }
            set
            {
                this.label.money = value;
            }
        }

        /// <summary>
        /// Animations move the offset 30 units up, or down when money is negative.
        /// </summary>
        private Vector3 screenOffsetTarget = Vector3.up * 30f;

        private void Awake()
        {
            this.rectTransform = base.GetComponent<RectTransform>();
            this.canvasGroup = base.GetComponent<CanvasGroup>();
            // Hidden until one of the show methods turns it on.
            base.gameObject.SetActive(false);
            this.additionalText.gameObject.SetActive(false);
            this.useWorldPosition = true;
            this.screenOffset = Vector3.zero;
        }

        private void Start()
        {
            this.rectTransform.SetParent(UIWorldOverlayController.Instance.transform, false);
            this.updatePosition();
        }

        private void LateUpdate()
        {
            this.updatePosition();
        }

        public void floatAwayFast()
        {
            this.updateMoneyColor();
            // The object is activated before StartCoroutine because Unity cannot start coroutines
            // on an inactive object. Stopping first lets a repeated call restart the animation
            // from the current offset.
            base.gameObject.SetActive(true);
            base.StopAllCoroutines();
            base.StartCoroutine(this.animateFast());
        }

        public void floatAwaySlow()
        {
            this.updateMoneyColor();
            base.gameObject.SetActive(true);
            base.StopAllCoroutines();
            base.StartCoroutine(this.animateSlow());
        }

        private IEnumerator animateFast()
        {
            Vector3 startScreenOffset = this.screenOffset;
            // Mathf.Sign returns 1 for zero, so a zero amount rises like a gain.
            Vector3 targetScreenOffset = startScreenOffset + this.screenOffsetTarget * Mathf.Sign(this.money);
            float t = 0f;
            while (t < 1f)
            {
                // Runs for about half a second, moving and fading at the same time.
                t += Time.unscaledDeltaTime * 2f;
                this.screenOffset = Vector3.Lerp(startScreenOffset, targetScreenOffset, Mathfx.Sinerp(0f, 1f, t));
                this.canvasGroup.alpha = Mathfx.Coserp(1f, 0f, t);
                yield return null;
            }
            UnityEngine.Object.Destroy(base.gameObject);
            yield break;
        }

        private IEnumerator animateSlow()
        {
            Vector3 startScreenOffset = this.screenOffset;
            Vector3 targetScreenOffset = startScreenOffset + this.screenOffsetTarget * Mathf.Sign(this.money);
            float t = 0f;
            while (t < 1f)
            {
                // Moves in about 0.2 seconds, holds for half a second of unscaled time, then fades
                // in about 0.125 seconds.
                t += Time.unscaledDeltaTime * 5f;
                this.screenOffset = Vector3.Lerp(startScreenOffset, targetScreenOffset, Mathfx.Sinerp(0f, 1f, t));
                yield return null;
            }
            yield return base.StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(0.5f));
            t = 0f;
            while (t < 1f)
            {
                t += Time.unscaledDeltaTime * 8f;
                this.canvasGroup.alpha = Mathfx.Coserp(1f, 0f, t);
                yield return null;
            }
            UnityEngine.Object.Destroy(base.gameObject);
            yield break;
        }

        private void updatePosition()
        {
            if (this.useWorldPosition)
            {
                Vector3 position = Camera.main.WorldToScreenPoint(this.worldPosition) + this.screenOffset;
                // WorldToScreenPoint returns the distance from the camera as z; it is divided by
                // 100 before being used as the overlay depth.
                position.z /= 100f;
                this.rectTransform.position = position;
            }
            else
            {
                this.rectTransform.position = this.screenPosition + this.screenOffset;
            }
            // Forces the rect transform to take the new position right away instead of waiting for
            // the next layout pass.
            this.rectTransform.ForceUpdateRectTransforms();
        }

        /// <summary>
        /// Starts no coroutine, so the label stays until something else removes it or starts an
        /// animation.
        /// </summary>
        public void setMoney(float money)
        {
            base.gameObject.SetActive(true);
            this.money = money;
            this.updateMoneyColor();
            this.updatePosition();
        }

        public void updateMoneyColor()
        {
            // Zero counts as positive.
            if (this.money < 0f)
            {
                this.moneyText.color = this.negativeColor;
            }
            else
            {
                this.moneyText.color = this.positiveColor;
            }
            this.moneyText.text = TextUtility.formatMoney(this.money);
        }

        public void setAdditionalText(string text)
        {
            // Null or empty text hides the extra line.
            if (string.IsNullOrEmpty(text))
            {
                this.additionalText.gameObject.SetActive(false);
                return;
            }
            this.additionalText.gameObject.SetActive(true);
            this.additionalText.text = text;
        }
    }
}
