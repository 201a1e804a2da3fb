/*
 * Spins the object about rotationAxis at 200 degrees per second times direction, only while
 * visible. Awake disables it until Unity reports visibility, and a direction of 0 gives no spin.
 */
using UnityEngine;

public class FrictionWheelAnimator : MonoBehaviour
{
	[SerializeField]
	private int direction;

	[SerializeField]
	private Vector3 rotationAxis = Vector3.up;

	private void Awake()
	{
		OnBecameInvisible();
	}

	private void Update()
	{
		base.transform.Rotate(rotationAxis * (Time.deltaTime * 200f * direction));
	}

	private void OnBecameVisible()
	{
		base.enabled = true;
	}

	private void OnBecameInvisible()
	{
		base.enabled = false;
	}
}
