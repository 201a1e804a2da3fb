/*
 * Every frame, aligns each part's up axis with the line between the two parts. With the default
 * directions, partA points toward partB and partB toward partA. It runs only while visible.
 */
using UnityEngine;

public class HydraulicPistonFullRotation : MonoBehaviour {

	public Transform partA;
	public Transform partB;

	public int partADirection = 1;
	public int partBDirection = -1;

	private void Start() {
		OnBecameInvisible();
	}

	private void Update() {
		Vector3 v1 = partB.transform.position - partA.transform.position;
		// Multiplying by a direction of -1 reverses the vector.
		partA.transform.up = v1 * this.partADirection;

		partB.transform.up = v1 * this.partBDirection;
	}

	private void OnBecameVisible() {
		enabled = true;
	}

	private void OnBecameInvisible() {
		enabled = false;
	}

}
