/*
 * Rotates each restraint from its neutral local rotation by Euler angles for the open and the
 * closed pose. Each polled frame it eases with Slerp, until every restraint is within 0.5° of its
 * target. Awake zeroes one of the two angle sets, so the modeled pose counts as closed when
 * startClosed is set and as open otherwise.
 */
using UnityEngine;

/// <summary>
/// Restraint controller which rotates the restraints.
/// </summary>
/// <seealso cref="RestraintController" />
public class RestraintRotationController : RestraintController {

	[OnlyVisibleIf("startClosed", false)]
	public Vector3 closedAngles;
	[OnlyVisibleIf("startClosed", true)]
	public Vector3 openAngles;

	public bool startClosed;

	protected override void Awake() {
		base.Awake();

		if (startClosed) {
			closedAngles = Vector3.zero;
			// currentState would otherwise stay OPEN, so only the closed case sets it.
			currentState = State.CLOSED;
		} else {
			openAngles = Vector3.zero;
		}
	}

	protected override bool reachedClosedState() {
		return rotateTo(closedAngles);
	}

	protected override bool reachedOpenedState() {
		return rotateTo(openAngles);
	}

	private bool rotateTo(Vector3 rotateToAngles) {
		bool reachedState = true;
		foreach (Restraint restraint in restraints) {
			Quaternion rotation = restraint.transform.localRotation;
			Quaternion targetRotation = restraint.neutralRotation * Quaternion.Euler(rotateToAngles);
			// Each frame covers deltaTime × 3 of the remaining angle, which is 5% at 60 fps. The
			// approach slows down and only ends because of the 0.5° cutoff.
			rotation = Quaternion.Slerp(rotation, targetRotation, Time.deltaTime * 3);
			restraint.transform.localRotation = rotation;

			// The state counts as reached only if every restraint is close enough. With no
			// restraints, it is reached at once.
			if (Quaternion.Angle(rotation, targetRotation) > 0.5f) {
				reachedState = false;
			}
		}

		return reachedState;
	}

	protected override void setToClosedPosition() {
		foreach (Restraint restraint in restraints) {
			Quaternion rotation = restraint.neutralRotation * Quaternion.Euler(closedAngles);
			restraint.transform.localRotation = rotation;
		}
	}

	protected override void setToOpenedPosition() {
		foreach (Restraint restraint in restraints) {
			Quaternion rotation = restraint.neutralRotation * Quaternion.Euler(openAngles);
			restraint.transform.localRotation = rotation;
		}
	}

}
