/*
 * Queued action that plays an Animator state by hash when triggered, then drops the Animator
 * reference so the pooled instance keeps none.
 */
using UnityEngine;

public class ActionAnimatorPlay : IQueuedAction
{
    public Animator animator;
    public int id;

    public void trigger()
    {
        if (animator != null)
        {
            animator.Play(id);
        }
        animator = null;
    }

    public void set(Animator animator, int id)
    {
        this.animator = animator;
        this.id = id;
    }
}
