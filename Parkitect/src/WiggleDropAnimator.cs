/*
 * Drops the object from 0.3 units above with a bouncing step while it wobbles. The tilt target
 * ghostVelocity reverses and shrinks on each bounce. The loop ends once the object is near its end
 * height, slow, and the tilt target is small, then position and rotation snap back.
 */
using System.Collections;
using UnityEngine;

public class WiggleDropAnimator : ObjectAnimator
{
	public GameObject plopParticlesGO;

	public Vector3 ghostVelocity;

	protected override IEnumerator animate()
	{
		Vector3 endPos = base.transform.position;
		Quaternion startRotation = base.transform.rotation;
		BuildableObject buildableObject = base.gameObject.GetComponent<BuildableObject>();
		buildableObject.spawnSound.play2D();
		Vector3 pos = endPos;
		pos.y += 0.3f;
		float vel = 0f;
		Vector3 currentGhostVelocity = ghostVelocity;
		bool spawnedParticles = false;
		while (pos.y - endPos.y > 0.05f || (Mathf.Abs(vel) > 0.5f || ghostVelocity.sqrMagnitude > 0.010000001f))
		{
			// Each frame adds a fixed downward kick and damps by 10% regardless of frame time;
			// only the position step scales by unscaledDeltaTime.
			vel -= 0.8f;
			vel *= 0.9f;
			pos.y += vel * Time.unscaledDeltaTime;
			if (pos.y < endPos.y)
			{
				pos.y = endPos.y;
				// A bounce keeps 65% of the speed and flips the wobble target at 30% strength;
				// particles appear only on the first contact.
				vel *= -0.65f;
				ghostVelocity *= -0.3f;
				if (!spawnedParticles && plopParticlesGO != null)
				{
					GameObject gameObject = UnityEngine.Object.Instantiate(plopParticlesGO);
					gameObject.transform.position = endPos;
					spawnedParticles = true;
				}
			}
			base.transform.position = pos;
			currentGhostVelocity = Vector3.Lerp(currentGhostVelocity, ghostVelocity, Time.unscaledDeltaTime * 30f);
			base.transform.rotation = Quaternion.FromToRotation(Vector3.up, currentGhostVelocity + Vector3.up) * startRotation;
			yield return null;
		}
		base.transform.position = endPos;
		base.transform.rotation = startRotation;
		triggerAnimationFinished();
	}
}
