/*
 * Slides the object 85 units up into its resting local position after a random delay of up to one
 * second, easing over 1.5 unscaled seconds. It then bobs the object forever along movement.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BalloonMoveAnimator : MonoBehaviour
{
	public float cycleDuration;

	public Vector2 movement = Vector2.up;

	private void Start()
	{
		base.StartCoroutine(animateBounce());
	}

	private IEnumerator<WaitForSeconds> animateBounce()
	{
		Vector2 endPos = transform.localPosition;
		Vector2 startPos = endPos - Vector2.up * 85f;
		base.transform.localPosition = startPos;
		
		yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 1f));
		
		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 1.5f);
			base.transform.localPosition = Mathfx.Sinerp(startPos, endPos, t);
			yield return null;
		}
		t = 0f;
		while (true)
		{
			// The sine argument is t/cycleDuration*2, so one full swing takes π·cycleDuration
			// seconds.
			base.transform.localPosition = endPos + movement * Mathf.Sin(t / cycleDuration * 2f);
			t += Time.unscaledDeltaTime;
			yield return null;
		}
	}
}
