/*
 * Shows one product effect as a name plus an arrow whose color tells whether the change is good
 * and whose angle shows its direction and size.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ProductEffectEntry : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI nameText;
		[SerializeField] private Image effectValueArrow;

		public void setData(string name, bool highIsPositive, float effectValue)
		{
			this.nameText.text = name;

			// An effect of exactly zero is not positive and gets the bad color.
			var isPositive = (effectValue > 0 && highIsPositive) || (effectValue < 0 && !highIsPositive);

			if (isPositive)
				this.effectValueArrow.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusGood;
			else
				this.effectValueArrow.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
			
			// The arrow starts at -90 degrees and turns by 45, or by 90 when |effectValue| > 0.5,
			// with the sign of effectValue. Example: -0.7 gives -90 - 90 = -180, and 0.3 gives
			// -45.
			float zRotation = 45;
			if (Mathf.Abs(effectValue) > .5f)
				zRotation *= 2;

			if (effectValue < 0)
				zRotation *= -1;

			this.effectValueArrow.transform.localEulerAngles = new Vector3(0,0,-90 + zRotation);
		}
	}
}
