/*
 * Queued action that sets an Animator trigger parameter by hash, then drops the Animator reference
 * for pooling.
 */
using UnityEngine;

public class ActionSetAnimatorTrigger : IQueuedAction
{
    public Animator animator;
    public int id;

    public void trigger()
    {
        if (animator != null)
        {
            animator.SetTrigger(id);
        }

        animator = null;
    }

    public void set(Animator animator, int id)
    {
        this.animator = animator;
        this.id = id;
    }
}
