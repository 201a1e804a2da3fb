/*
 * Queued action that resets an Animator trigger parameter by hash, then drops the Animator
 * reference for pooling.
 */
using UnityEngine;

public class ActionResetAnimatorTrigger : IQueuedAction
{
    public Animator animator;
    public int id;

    public void trigger()
    {
        if (animator != null)
        {
            animator.ResetTrigger(id);
        }

        animator = null;
    }

    public void set(Animator animator, int id)
    {
        this.animator = animator;
        this.id = id;
    }
}
