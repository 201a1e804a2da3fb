using UnityEngine;

public class ResultActionWaitForAnimatorNotInOrTransitioningToTaggedState : QueuedActionWithResult {
	public Animator animator;
	public int animationLayerIndex;
	public int animationStateTagHash;
	public float delay; // to give animator time to initialise first state properly

	public override void trigger() {
		delay -= Time.deltaTime;

		// Matches any state carrying the tag hash, not one specific state. A null animator
		// finishes at once.
		if (animator == null || delay < 0 && !animator.IsInOrTransitioningToTaggedState(animationLayerIndex, animationStateTagHash)) {
			hasResult = true;
			animator = null;
		}
	}

	/// <summary>
	/// The delay counts down in scaled time, with a default of 0.5 seconds.
	/// </summary>
	public void set(Animator animator, int animationLayerIndex, int animationStateTagHash, float delay = 0.5f) {
		this.animator = animator;
		this.animationLayerIndex = animationLayerIndex;
		this.animationStateTagHash = animationStateTagHash;
		this.delay = delay;
	}
}
