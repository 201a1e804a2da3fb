/*
 * Slides the object 0.2 units along its forward axis into its placed position, then plays the
 * spawn sound of any BuildableObject and signals the end.
 */
using System;
using System.Collections;
using UnityEngine;

public class DropForwardAnimator : ObjectAnimator
{
	[NonSerialized]
	public float direction = 1f;

	protected override IEnumerator animate()
	{
		Vector3 start = base.gameObject.transform.position;
		Vector3 target = base.gameObject.transform.position;
		// A direction of -1 starts the object in front rather than behind.
		start -= base.gameObject.transform.forward * 0.2f * direction;
		float t = 0f;
		while (t < 1f)
		{
			// At 5 per second t reaches 1 after 0.2 seconds, and the clamp makes the last frame
			// land exactly on the target.
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);
			base.gameObject.transform.position = Vector3.Lerp(start, target, Mathfx.Sinerp(0f, 1f, t));
			yield return null;
		}
		BuildableObject buildableObject = base.gameObject.GetComponent<BuildableObject>();
		if (buildableObject != null)
		{
			buildableObject.spawnSound.play2D();
		}
		triggerAnimationFinished();
	}
}
