/*
 * Plays a slide animation at a random speed and opens the exit once the clip has run through.
 */
using System;
using UnityEngine;

public class SpiralSlide : FlatRide
{
    [NonSerialized]
    public static readonly int animationParamSlidingSpeed = Animator.StringToHash("SlidingSpeed");
    
    [NonSerialized]
    private static readonly int animationSlide = Animator.StringToHash("Base Layer.Slide");

    private Animator animator;
    private int frame;

    protected override void Awake()
    {
        base.Awake();

        animator = GetComponent<Animator>();
    }

    public override void onStartRide()
    {
        base.onStartRide();
        
        frame = 0;
        
        // The speed lies in 0.5 to 1.0 and is raised by a quarter in rain, up to 1.25.
        float slidingSpeed = UnityEngine.Random.Range(0.5f, 1.0f);
        
        if(GameController.Instance.park.weatherController.IsRaining)
            slidingSpeed *= 1.25f;
            
        animator.SetFloat(animationParamSlidingSpeed, slidingSpeed);
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        // Counts ticks, not seconds; the slide clip starts on the twentieth active tick.
        frame++;
        if (frame == 20)
        {
            animator.Play(animationSlide);
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // Guests leave only after tick 20, once the slide state has played to normalized time 1,
        // and never while broken.
        bool val = frame > 20 && animator.IsInOrTransitioningToState(0, animationSlide) && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f;

        if (val && isBroken())
            val = false;

        return val;
    }

    public override bool letGuestsOut(StationController stationController)
    {
        bool val = base.letGuestsOut(stationController);
        // Resets the animator so the next ride restarts from idle.
        animator.Play("Idle");
        return val;
    }
}
