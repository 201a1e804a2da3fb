/*
 * Grows a support outward. Its x and z scale start at zero, and after an optional real-time delay
 * an optional particle effect is spawned at bottom. x and z then ease from 0 to 1 over 0.3
 * seconds, after which the original scale is restored.
 */
using System.Collections;
using UnityEngine;

public class SupportScaleAnimator : ObjectAnimator
{
	public GameObject plopParticlesGO;

	public Vector3 bottom;

	public float delay;

	protected override IEnumerator animate()
	{
		Vector3 localScale = base.transform.localScale;
		Vector3 finalScale = localScale;
		localScale.z = (localScale.x = 0f);
		base.transform.localScale = localScale;
		if (delay != 0f)
		{
			yield return new WaitForSecondsRealtime(delay);
		}
		if (plopParticlesGO != null)
		{
			GameObject plopParticles = UnityEngine.Object.Instantiate(plopParticlesGO);
			plopParticles.transform.position = bottom;
		}
		float t = 0f;
		float duration = 0.3f;
		while (t < duration)
		{
			float easedScale = (float)Mathfx.BackEaseOut(t, 0.0, 1.0, duration);
			localScale.x = easedScale;
			localScale.z = easedScale;
			base.transform.localScale = localScale;
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
			yield return null;
		}
		// Snaps to the saved scale, since the eased width ends at 1 rather than at the original x
		// and z.
		base.transform.localScale = finalScale;
		triggerAnimationFinished();
	}
}
