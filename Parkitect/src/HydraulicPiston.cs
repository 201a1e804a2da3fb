/*
 * Every frame, points two piston parts at each other by rotating each one about its local X axis,
 * plus a per-part angle offset. Start disables the component, so it then updates only while
 * visible.
 */
using UnityEngine;

public class HydraulicPiston : MonoBehaviour {

	public Transform partA;
	public int partAAngleOffset;

	public Transform partB;
	public int partBAngleOffset = 180;

	private void Start() {
		OnBecameInvisible();
	}

	private void Update() {
		// Resetting to identity first makes InverseTransformPoint measure in the unrotated frame,
		// so the angle is absolute instead of adding up across frames.
		partA.localRotation = Quaternion.identity;
		partB.localRotation = Quaternion.identity;

		Vector3 v = partA.InverseTransformPoint(partB.transform.position);
		// If the other part lies along local +Y (z = 0), Atan2 gives 90°, so the rotation is 0
		// before the offset.
		float rotation = 90 - Mathf.Atan2(v.y, v.z) * Mathf.Rad2Deg;

		partA.transform.localRotation = Quaternion.Euler(rotation + partAAngleOffset, 0, 0);

		Vector3 v2 = partB.InverseTransformPoint(partA.transform.position);
		float rotation2 = 90 - Mathf.Atan2(v2.y, v2.z) * Mathf.Rad2Deg;

		partB.transform.localRotation = Quaternion.Euler(rotation2 + partBAngleOffset, 0, 0);
	}

	private void OnBecameVisible() {
		enabled = true;
	}

	private void OnBecameInvisible() {
		enabled = false;
	}

}
