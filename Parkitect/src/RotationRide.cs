using UnityEngine;

/// <summary>
/// Baseclass for flat rides which rotate.
/// </summary>
/// <seealso cref="FlatRide" />
public abstract class RotationRide : FlatRide {

	[Serialized] protected float speed;

	/// <returns>The angle delta in degrees.</returns>
	protected float rotateTowards(Quaternion targetRotation, ref Quaternion rotation, ref float speed) {
		// Speed is capped by the remaining angle so the rotation slows near the target. The cap is
		// written back to the caller through ref.
		float angle = Quaternion.Angle(rotation, targetRotation);

		speed = Mathf.Min(speed, angle);

		// Turns at least 1 degree per second so the target is still reached when speed drops near
		// zero. The returned delta uses the uncapped-below speed and can be smaller than the
		// actual turn.
		rotation = Quaternion.RotateTowards(rotation, targetRotation,
			Mathf.Max(1f, speed) * Time.deltaTime);

		return speed * Time.deltaTime;
	}

}
