/*
 * Queued action that sets an Animator bool parameter by hash; a destroyed or missing Animator
 * compares equal to null and is skipped.
 */
using UnityEngine;

public class ActionSetAnimatorBool : IQueuedAction
{
    public Animator animator;
    public int id;
    public bool value;

    public void trigger()
    {
        if (animator != null)
        {
            animator.SetBool(id, value);
        }

        animator = null;
    }

    public void set(Animator animator, int id, bool value)
    {
        this.animator = animator;
        this.id = id;
        this.value = value;
    }
}
