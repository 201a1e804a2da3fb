/*
 * Grows the object in two stages. Over startDuration seconds it eases from startScale to
 * foompScale, then over foompDuration seconds it moves from there to the scale it had at start.
 * The spawn sound plays as growth begins, and the end is signalled after the second stage.
 */
using System;
using System.Collections;
using UnityEngine;

public class GrowFoompAnimator : ObjectAnimator
{
	[NonSerialized]
	public Vector3 startScale = Vector3.zero;

	[NonSerialized]
	public Vector3 foompScale = new Vector3(0f, 1f, 0f);

	[NonSerialized]
	public float startDuration = 0.75f;

	[NonSerialized]
	public float foompDuration = 0.25f;

	protected override IEnumerator animate()
	{
		Vector3 currentScale = startScale;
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
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 1f / startDuration);
			currentScale = Vector3.Lerp(startScale, foompScale, Mathfx.Hermite(0f, 1f, t));
			base.transform.localScale = currentScale;
			yield return null;
		}
		t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 1f / foompDuration);
			currentScale = Mathfx.Berp(foompScale, endScale, t);
			base.transform.localScale = currentScale;
			yield return null;
		}
		triggerAnimationFinished();
	}
}
