/*
 * Animator state behaviour that mirrors whether its state is active into a bool parameter named in
 * the inspector: true on entering the state and false on leaving it.
 */
using UnityEngine;

public class OnStateEnterExitListener : StateMachineBehaviour {
	[SerializeField] private string parameterName;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		base.OnStateEnter(animator, stateInfo, layerIndex);
		animator.SetBool(parameterName, true);
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		base.OnStateExit(animator, stateInfo, layerIndex);
		animator.SetBool(parameterName, false);
	}
}
