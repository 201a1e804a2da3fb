using UnityEngine;

public class ResultActionWaitForAnimatorNotInOrTransitioningToState : QueuedActionWithResult {
	public Animator animator;
	public int animationLayerIndex;
	public int animationFullPathHash;
	public float delay; // to give animator time to initialise first state properly

	public override void trigger() {
		delay -= Time.deltaTime;

		// A null animator finishes at once; otherwise it is done after the delay, once the layer
		// is neither in nor heading to the state.
		if (animator == null || delay < 0 && !animator.IsInOrTransitioningToState(animationLayerIndex, animationFullPathHash)) {
			hasResult = true;
			animator = null;
		}
	}

	/// <summary>
	/// The delay counts down in scaled time, with a default of 0.5 seconds.
	/// </summary>
	public void set(Animator animator, int animationLayerIndex, int animationFullPathHash, float delay = 0.5f) {
		this.animator = animator;
		this.animationLayerIndex = animationLayerIndex;
		this.animationFullPathHash = animationFullPathHash;
		this.delay = delay;
	}
}
