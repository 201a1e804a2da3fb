/*
 * Lifts the object by offsetY, eases it back down to its starting height, then plays the spawn
 * sound of any BuildableObject and signals the end.
 */
using System;
using System.Collections;
using UnityEngine;

public class DropAnimator : ObjectAnimator
{
	[NonSerialized]
	public float offsetY = 0.2f;

	protected override IEnumerator animate()
	{
		Vector3 pos = base.gameObject.transform.position;
		float targetY = pos.y;
		pos.y += offsetY;
		// Lerp only approaches the target, so the loop stops within 0.01 and the snap below covers
		// the rest; a zero or negative offsetY skips the loop.
		while (pos.y > targetY + 0.01f)
		{
			pos.y = Mathf.Lerp(pos.y, targetY, Time.unscaledDeltaTime * 30f);
			base.gameObject.transform.position = pos;
			yield return null;
		}
		pos.y = targetY;
		base.gameObject.transform.position = pos;
		BuildableObject buildableObject = base.gameObject.GetComponent<BuildableObject>();
		if (buildableObject != null)
		{
			buildableObject.spawnSound.play2D();
		}
		triggerAnimationFinished();
	}
}
