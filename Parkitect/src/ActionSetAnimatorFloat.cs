/*
 * Queued action that sets an Animator float parameter by hash; a destroyed or missing Animator
 * compares equal to null and is skipped.
 */
using UnityEngine;

public class ActionSetAnimatorFloat : IQueuedAction
{
    public Animator animator;
    public int id;
    public float value;

    public void trigger()
    {
        if (animator != null)
        {
            animator.SetFloat(id, value);
        }
        animator = null;
    }

    public void set(Animator animator, int id, float value)
    {
        this.animator = animator;
        this.id = id;
        this.value = value;
    }
}
