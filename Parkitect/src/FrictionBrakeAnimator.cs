/*
 * Opens and closes a pair of friction brake pads as trains cross a track segment. The pads start
 * closed, open when the first car enters and close when the last car leaves. Each move is a
 * coroutine that slides the pads' local x to ±0.013 or back to 0.
 */
using System.Collections;
using UnityEngine;

public class FrictionBrakeAnimator : MonoBehaviour
{
	public void setBrakeGameObjects(TrackSegment4 trackSegment, GameObject leftBrake, GameObject rightBrake)
	{
		this.leftBrake = leftBrake;
		this.rightBrake = rightBrake;
		// Moves the pads into the closed position, matching closed starting as true.
		leftBrake.transform.Translate(-0.013f, 0f, 0f);
		rightBrake.transform.Translate(0.013f, 0f, 0f);
		trackSegment.OnCarEnters += this.onCarEnters;
		trackSegment.OnCarLeaves += this.onCarLeaves;
	}

	public void onCarEnters(Train train, int carNumber)
	{
		if (carNumber == 0)
		{
			if (this.closed)
			{
				// Stopping running coroutines first keeps an unfinished close from fighting the
				// new open.
				base.StopAllCoroutines();
				base.StartCoroutine(this.animateDistance(0f));
			}
			this.closed = false;
		}
	}

	public void onCarLeaves(Train train, int carNumber)
	{
		if (carNumber == train.cars.Count - 1)
		{
			if (!this.closed)
			{
				base.StopAllCoroutines();
				base.StartCoroutine(this.animateDistance(0.013f));
			}
			this.closed = true;
		}
	}

	private IEnumerator animateDistance(float distance)
	{
		// Pads that were never set or are destroyed end the animation at once.
		if (this.leftBrake == null || this.rightBrake == null)
		{
			yield break;
		}
		Vector3 leftBrakePosition = this.leftBrake.transform.localPosition;
		Vector3 rightBrakePosition = this.rightBrake.transform.localPosition;
		float t = 0f;
		while (t < 1f)
		{
			// t reaches 1 after about 0.2 s. Each lerp starts from the already moved x, so the
			// pads ease in and land exactly on the target once t is 1.
			t = Mathf.Clamp01(t + Time.deltaTime * 5f);
			leftBrakePosition.x = Mathf.Lerp(leftBrakePosition.x, -distance, t);
			rightBrakePosition.x = Mathf.Lerp(rightBrakePosition.x, distance, t);
			this.leftBrake.transform.localPosition = leftBrakePosition;
			this.rightBrake.transform.localPosition = rightBrakePosition;
			yield return null;
		}
		yield break;
	}

	private GameObject leftBrake;

	private GameObject rightBrake;

	private bool closed = true;

	private const float closeDistance = 0.013f;
}
