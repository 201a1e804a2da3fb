using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FadeTransitionBlackOut : MonoBehaviour {
	private Image image;

	public float countdown = 1f;

	private void Awake() {
		this.image = GetComponentInChildren<Image>();
	}

	public IEnumerator fade() {
		var t = 0.0f;
		var c = image.color;

		while (t < 1) {
			// Unscaled time keeps fading while paused; countdown 2 takes two seconds.
			t += Time.unscaledDeltaTime / countdown;

			// Lerp clamps t above 1, so the last frame ends fully transparent.
			c.a = Mathf.Lerp(1, 0, t);

			image.color = c;

			yield return null;
		}
	}
}
