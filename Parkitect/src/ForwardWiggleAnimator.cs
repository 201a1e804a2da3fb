/*
 * Tips the object forward or backward by a random amount and then back upright, signalling the end
 * once it is upright. A tilt vector along the forward axis is eased toward a random target, then
 * toward zero. Each frame, the rotation bending up onto up plus that vector is applied on top of
 * the starting rotation.
 */
using System.Collections;
using UnityEngine;

public class ForwardWiggleAnimator : ObjectAnimator
{
	protected override IEnumerator animate()
	{
		Quaternion startRotation = base.gameObject.transform.rotation;
		Vector3 currentGhostVelocity = Vector3.zero;
		Vector3 ghostVelocity = UnityEngine.Random.Range(-0.3f, 0.3f) * base.gameObject.transform.forward;
		base.gameObject.transform.rotation = Quaternion.FromToRotation(Vector3.up, currentGhostVelocity + Vector3.up) * startRotation;
		float t = 0f;
		while (t < 1f)
		{
			// t is not clamped here, but Vector3.Lerp clamps its own argument, so a value past 1
			// just copies the target.
			t += Time.unscaledDeltaTime * 5f;
			currentGhostVelocity = Vector3.Lerp(currentGhostVelocity, ghostVelocity, t);
			base.gameObject.transform.rotation = Quaternion.FromToRotation(Vector3.up, currentGhostVelocity + Vector3.up) * startRotation;
			yield return null;
		}
		ghostVelocity = Vector3.zero;
		t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4f);
			currentGhostVelocity = Vector3.Lerp(currentGhostVelocity, ghostVelocity, t);
			base.gameObject.transform.rotation = Quaternion.FromToRotation(Vector3.up, currentGhostVelocity + Vector3.up) * startRotation;
			yield return null;
		}
		triggerAnimationFinished();
	}
}
