/*
 * Scales the object from startScale up to the local scale it had at start, over duration seconds
 * of unscaled time. It plays the spawn sound as growth begins and signals the end.
 */
using System;
using System.Collections;
using UnityEngine;

public class GrowAnimator : ObjectAnimator
{
	[NonSerialized]
	public Vector3 startScale = Vector3.zero;

	[NonSerialized]
	public float duration = 1f;

	protected override IEnumerator animate()
	{
		Vector3 currentScale = startScale;
		// The final size is whatever scale the object has when the coroutine begins, so it must be
		// set before Start.
		Vector3 endScale = base.transform.localScale;
		base.transform.localScale = currentScale;
		BuildableObject buildableObject = base.gameObject.GetComponent<BuildableObject>();
		if (buildableObject != null)
		{
			buildableObject.spawnSound.play2D();
		}
		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 1f / duration);
			currentScale = Mathfx.Berp(startScale, endScale, t);
			base.transform.localScale = currentScale;
			yield return null;
		}
		triggerAnimationFinished();
	}
}
