/*
 * Keeps the bumper car arena's ball in play. Each physics step adds a small horizontal pull toward
 * the arena centre. After each frame the ball is clamped inside the walls and between resting on
 * the floor and a height of one unit.
 */
using System;
using UnityEngine;

public class BumperCarBall : MonoBehaviour, IFixedUpdateEvent
{
	[NonSerialized]
	public BumperCars bumperCars;

	private SphereCollider sphereCollider;
	private Rigidbody rigidBody;
	
	public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

	private void Awake()
	{
		sphereCollider = GetComponent<SphereCollider>();
		rigidBody = GetComponent<Rigidbody>();
		ObjectEventManager.add(this);
	}

	private void OnDestroy()
	{
		ObjectEventManager.remove(this);
	}

	public void eventFixedUpdate()
	{
		// Direction to the arena centre with height removed. At the exact centre, Normalize leaves
		// a zero vector, so no pull is added.
		Vector3 vector = bumperCars.transform.position - transform.position;
		vector.y = 0.0f;
		vector.Normalize();
		// Adding 0.001 per step builds up slowly and drifts a resting ball back toward the middle.
		rigidBody.velocity += vector * 0.001f;
	}

	protected void LateUpdate()
	{
		// Insetting by the sphere radius keeps the ball's surface, not just its centre, inside the
		// walls and above the floor.
		transform.localPosition = new Vector3(
			Mathf.Clamp(transform.localPosition.x, -bumperCars.xSize / 2f + sphereCollider.radius,
				bumperCars.xSize / 2f - sphereCollider.radius),
			Mathf.Clamp(transform.localPosition.y, sphereCollider.radius, 1f),
			Mathf.Clamp(transform.localPosition.z, -bumperCars.zSize / 2f + sphereCollider.radius,
				bumperCars.zSize / 2f - sphereCollider.radius));
	}

	public float getRadius()
	{
		return sphereCollider.radius;
	}
}
