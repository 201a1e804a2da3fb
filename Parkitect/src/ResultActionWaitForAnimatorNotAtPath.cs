using UnityEngine;

public class ResultActionWaitForAnimatorNotAtPath : QueuedActionWithResult {
	public Animator animator;
	public int animationFullPathHash;
	public float delay; // to give animator time to initialise first state properly

	public override void trigger() {
		// Scaled time, so the delay stalls while timeScale is 0.
		delay -= Time.deltaTime;

		// && binds tighter than ||. A null animator finishes at once; otherwise it waits out the
		// delay, then for a different state on layer 0.
		if (animator == null || delay < 0 && animator.GetCurrentAnimatorStateInfo(0).fullPathHash != animationFullPathHash) {
			hasResult = true;
			animator = null;
		}
	}

	public void set(Animator animator, int animationFullPathHash, float delay = 0.5f) {
		this.animator = animator;
		this.animationFullPathHash = animationFullPathHash;
		this.delay = delay;
	}
}
