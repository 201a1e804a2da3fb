/*
 * Restraint controller backed by an Animator on the same GameObject. Starting to open or close
 * sets a trigger. The base class polls whether layer 0 is in the Opened or Closed state, then
 * plays that state directly so the pose ends there. Hashes are computed once for all instances.
 */
using UnityEngine;

/// <summary>
/// Restraint controller which uses animations.
/// </summary>
/// <seealso cref="RestraintController" />
public class RestraintAnimationController : RestraintController {

	/// <summary>
	/// The state hashes include the layer name, to match the state check on layer 0.
	/// </summary>
	private static readonly int animationClosed = Animator.StringToHash("Base Layer.Closed");
	private static readonly int animationOpened = Animator.StringToHash("Base Layer.Opened");

	private static readonly int animationTriggerClose = Animator.StringToHash("TriggerClose");
	private static readonly int animationTriggerOpen = Animator.StringToHash("TriggerOpen");

	private Animator animator;

	protected override void Awake() {
		base.Awake();

		animator = GetComponent<Animator>();
	}

	protected override bool reachedClosedState() {
		return animator.IsInState(0, animationClosed);
	}

	protected override bool reachedOpenedState() {
		return animator.IsInState(0, animationOpened);
	}

	protected override void setToClosedPosition() {
		// A trigger that was set and not yet used stays pending, so the opposite one is cleared
		// before the state is forced.
		animator.ResetTrigger(animationTriggerOpen);
		animator.Play(animationClosed);
	}

	protected override void setToOpenedPosition() {
		animator.ResetTrigger(animationTriggerClose);
		animator.Play(animationOpened);
	}

	protected override void startClosing() {
		base.startClosing();

		// Runs the base hook first, then fires the animation.
		animator.SetTrigger(animationTriggerClose);
	}

	protected override void startOpening() {
		base.startOpening();

		animator.SetTrigger(animationTriggerOpen);
	}

}
