/*
 * Slides each restraint between its neutral local position (open) and that position plus
 * closedTranslation (closed). Each polled frame it eases with Lerp until every restraint is within
 * 0.01 units, then the set-position methods snap it to the exact spot.
 */
using UnityEngine;

/// <summary>
/// Restraint controller which translates the restraints.
/// </summary>
/// <seealso cref="RestraintController" />
public class RestraintTranslationController : RestraintController {

	public Vector3 closedTranslation;

	protected override bool reachedClosedState() {
		return translateTo(closedTranslation);
	}

	protected override bool reachedOpenedState() {
		return translateTo(Vector3.zero);
	}

	/// <summary>
	/// The parameter hides the field of the same name. Opening passes Vector3.zero.
	/// </summary>
	private bool translateTo(Vector3 closedTranslation) {
		bool reachedState = true;
		foreach (Restraint restraint in restraints) {
			Vector3 position = restraint.transform.localPosition;
			Vector3 targetPosition = restraint.neutralPosition + closedTranslation;

			// Moving 1 unit at 60 fps leaves 0.95 after one frame. It takes about 90 frames (≈1.5
			// s) to get within 0.01.
			position = Vector3.Lerp(position, targetPosition, Time.deltaTime * 3);
			restraint.transform.localPosition = position;

			// With no restraints, this returns true at once.
			if ((position - targetPosition).magnitude > 0.01f) {
				reachedState = false;
			}
		}

		return reachedState;
	}

	protected override void setToClosedPosition() {
		foreach (Restraint restraint in restraints) {
			Vector3 position = restraint.neutralPosition + closedTranslation;
			restraint.transform.localPosition = position;
		}
	}

	protected override void setToOpenedPosition() {
		foreach (Restraint restraint in restraints) {
			Vector3 position = restraint.neutralPosition;
			restraint.transform.localPosition = position;
		}
	}

}
