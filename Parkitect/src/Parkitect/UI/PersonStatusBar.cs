/*
 * One stat bar. lerpValue moves the slider a fraction t toward a 0..1 value and colours the fill
 * from the gradient. updateArrowIndicator shows whether the target lies above or below the bar.
 * With negativeToPositive true a rising value is shown as good; false reverses both the gradient
 * lookup and the arrow colour.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class PersonStatusBar : MonoBehaviour
	{
		[SerializeField]
		private PaletteGradient sliderColorPaletteGradient;

		[SerializeField]
		private Slider slider;
		[SerializeField]
		private Image deltaArrow;
		[SerializeField]
		private bool negativeToPositive = true;

		public void lerpValue(float value, float t)
		{
			slider.normalizedValue = Mathf.Lerp(slider.normalizedValue, value, t);

			var sliderValue = slider.normalizedValue;

			if (!negativeToPositive)
			{
				// Example: with negativeToPositive false, a bar at 0.8 samples the gradient at
				// 0.2.
				sliderValue = 1 - sliderValue;
			}

			slider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(sliderValue);
		}

		public void updateArrowIndicator(float value)
		{
			// Unity refuses StartCoroutine on an inactive object, so inactive bars return early.
			if (!gameObject.activeInHierarchy) return;

			if (Mathf.Approximately(slider.normalizedValue, value))
			{
				deltaArrow.enabled = false;
				return;
			}

			deltaArrow.enabled = true;
			var getsWorse = slider.normalizedValue < value;

			var isBad = getsWorse;
			if (negativeToPositive) isBad = !isBad;

			if (getsWorse)
			{
				StartCoroutine(lerpArrowXScale(1));
			}
			else
			{
				StartCoroutine(lerpArrowXScale(-1));
			}

			if (isBad) 
			{
				deltaArrow.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
			} 
			else 
			{
				deltaArrow.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusGood;
			}
		}

		private IEnumerator lerpArrowXScale(float toScale)
		{
			var arrowScale = deltaArrow.transform.localScale;
			var targetScale = new Vector3(toScale, 1, 1);

			var t = 0f;
			while (t < 1f)
			{
				// Unscaled time times 5 flips the arrow in about 0.2 seconds, even while the game
				// is paused. The final assignment removes any overshoot past t 1.
				t += Time.unscaledDeltaTime * 5f;
				deltaArrow.transform.localScale = Vector3.Lerp(arrowScale, targetScale, t);
				yield return null;
			}

			deltaArrow.transform.localScale = targetScale;
		}
	}
}
