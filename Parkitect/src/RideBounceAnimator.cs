/*
 * Initializes the attached SerializedMonoBehaviour as a non-serialized preview. It then drops the
 * object 4 units below its position and, after a random real-time delay of 0–1 seconds, springs it
 * back up over 1.5 seconds with Berp.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RideBounceAnimator : MonoBehaviour
{
	private void Start()
	{
		SerializedMonoBehaviour component = base.GetComponent<SerializedMonoBehaviour>();
		component.dontSerialize = true;
		component.isPreview = true;
		component.Initialize();
		base.StartCoroutine(this.animateBounce());
	}

	private IEnumerator<WaitForSecondsRealtime> animateBounce()
	{
		Vector3 endPos = base.transform.position;
		Vector3 startPos = endPos - Vector3.up * 4f;
		base.transform.position = startPos;
		
		yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(0f, 1f));
		
		float t = 0f;
		while (t < 1f)
		{
			// Clamp01 ends the loop with t exactly 1, so the last frame evaluates Berp at its end
			// point.
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 1.5f);
			base.transform.position = Mathfx.Berp(startPos, endPos, t);
			yield return null;
		}
	}
}
