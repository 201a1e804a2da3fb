/*
 * Runs a ride whose main arm tilts up while three nested spinners turn, reverse direction at
 * random intervals and then stop one after another from the outside in. eventStart sets up the arm
 * and the spinners with their own speed caps and axes, and lists the spinners in an array for
 * random picks. onStartRide raises the arm. Each active tick advances all drivers, and the state
 * machine then starts the spinners halfway up, runs them for runDuration seconds with direction
 * changes, stops outer, middle and inner in turn, and lowers the arm.
 */
using System;
using UnityEngine;

/// <summary>
/// Tourbillon
/// </summary>
public class Tourbillon : FlatRide
{
    private enum State
    {
        STARTING,
        RUNNING,
        STOP_MIDDLE,
        STOP_INNER,
        STOPPING,
    }

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    /// <summary>
    /// Seconds since the spinners started; reset at each ride start.
    /// </summary>
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float runningForSeconds;

    /// <summary>
    /// Time left until the next random pause attempt.
    /// </summary>
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float directionChangeCountdown;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private RotateBetween mainArmRotator = new RotateBetween();

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator outerRotator = new Rotator();

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator middleRotator = new Rotator();

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator innerRotator = new Rotator();

    /// <summary>
    /// Pool for random direction changes, filled in eventStart.
    /// </summary>
    private Rotator[] rotators;

    /// <summary>
    /// Stop is requested once the spinners have run this many seconds; new direction changes end at
    /// 80% of it, which is 12 seconds.
    /// </summary>
    private float runDuration = 15;
    private int accelerationSpeed = 15;
    private const float maxSpeed = 100f;
    private const float outerRotatorMaxSpeed = 33.333332f;
    private const float middleRotatorMaxSpeed = 50f;
    private const float innerRotatorMaxSpeed = 100f;

    public Transform mainArmAxis, outerSpinnerAxis, middleSpinnerAxis, innerSpinnerAxis;
    public CaldavoEvent innerDecelerateSound, midDecelerateSound;

    public override void eventStart()
    {
        base.eventStart();

        // The arm moves from the rotation it has when eventStart runs to -38 degrees around X.
        this.mainArmRotator.Initialize(this.mainArmAxis, this.mainArmAxis.localRotation, Quaternion.Euler(-38f, 0, 0), 15f);
        // Integer division gives accelerations of 5, 7 and 15 for outer, middle and inner; the
        // middle spinner gets 7, not 7.5.
        this.outerRotator.Initialize(this.outerSpinnerAxis, this.accelerationSpeed / 3, outerRotatorMaxSpeed, Vector3.right);
        this.middleRotator.Initialize(this.middleSpinnerAxis, this.accelerationSpeed / 2, middleRotatorMaxSpeed, Vector3.forward);
        this.innerRotator.Initialize(this.innerSpinnerAxis, this.accelerationSpeed, innerRotatorMaxSpeed, -Vector3.right);

        this.outerRotator.setMinRotationSpeedPercent(0.8f);
        this.middleRotator.setMinRotationSpeedPercent(0.8f);
        this.innerRotator.setMinRotationSpeedPercent(0.8f);

        this.rotators = new Rotator[] { this.innerRotator, this.middleRotator, this.outerRotator };
    }

    public override void onStartRide()
    {
        base.onStartRide();
        this.currentState = State.STARTING;
        this.mainArmRotator.startFromTo();
        this.runningForSeconds = 0f;
        this.triggerAccelerateSound();
        // Only the inner spinner's direction is reset; middle and outer keep the direction the
        // last run ended with.
        this.innerRotator.setDirection(1);
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }

        this.mainArmRotator.tick(Time.deltaTime);
        this.outerRotator.tick(Time.deltaTime);
        this.middleRotator.tick(Time.deltaTime);
        this.innerRotator.tick(Time.deltaTime);

        if(currentState == State.STARTING)
        {
            // Spinners start once the arm is halfway up; until then the inner spinner's forward is
            // flattened every frame.
            if (this.mainArmRotator.getNormalizedPosition() >= 0.5f)
            {
                this.currentState = State.RUNNING;
                this.innerRotator.start();
                this.middleRotator.start();
                this.outerRotator.start();
                this.resetDirectionChangeCountdown();
            }
            else
            {
                // Zeroing y and reassigning forward keeps the inner spinner level as the arm
                // tilts.
                Vector3 forward = this.innerSpinnerAxis.forward;
                forward.y = 0;
                this.innerSpinnerAxis.forward = forward;
            }
        }
        else if (this.currentState == State.RUNNING)
        {
            this.runningForSeconds += Time.deltaTime;

            // Direction changes and the stop check are skipped while the outer spinner is above
            // its normal top speed, which can happen under a control failure.
            if (this.outerRotator.getCurrentSpeed() <= outerRotatorMaxSpeed)
            {
                this.changeRotationDirections();

                // Stopping needs the run time reached and all three spinners RUNNING, so a spinner
                // in the middle of a reversal delays it.
                if (!this.triggerIsBroken(BreakReason.CONTROL_FAILURE)
                    && this.runningForSeconds >= this.runDuration
                    && this.innerRotator.getState() == Rotator.State.RUNNING
                    && this.middleRotator.getState() == Rotator.State.RUNNING
                    && this.outerRotator.getState() == Rotator.State.RUNNING
                   )
                {
                    // Spinners stop outermost first; each later stage waits for the previous
                    // spinner to report stopped.
                    this.currentState = State.STOP_MIDDLE;
                    this.outerRotator.stop();
                    this.midDecelerateSound.playFlat(this.transform);
                }
            }
        }
        else if (this.currentState == State.STOP_MIDDLE)
        {
            if (!this.triggerIsBroken(BreakReason.CONTROL_FAILURE) && this.outerRotator.isStopped())
            {
                this.currentState = State.STOP_INNER;
                this.middleRotator.stop();
                this.innerDecelerateSound.playFlat(this.transform);
            }
        }
        else if (this.currentState == State.STOP_INNER)
        {
            if (!this.triggerIsBroken(BreakReason.CONTROL_FAILURE) && this.middleRotator.isStopped())
            {
                this.currentState = State.STOPPING;
                this.innerRotator.stop();
                this.mainArmRotator.startToFrom();
                this.triggerDecelerateSound();
            }
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        bool shouldLetGuestsOut = this.currentState == State.STOPPING && this.outerRotator.isStopped() && this.middleRotator.isStopped() && this.innerRotator.isStopped() && this.mainArmRotator.isStopped();
        return shouldLetGuestsOut;
    }

    private void changeRotationDirections()
    {
       this.directionChangeCountdown -= Time.deltaTime;

       int isPausingCount = 0;

       foreach (Rotator rotator in this.rotators)
       {
           // A paused spinner that has slowed to zero is reversed and restarted; while it is still
           // slowing it counts as pausing.
           if (rotator.getState() == Rotator.State.PAUSING)
           {
               if (rotator.getCurrentSpeed() <= 0)
               {
                   rotator.setDirection(rotator.getDirection() * -1);
                   rotator.start();
               }

               isPausingCount++;
           }
       }

       // When the countdown expires, one random spinner is paused only before 12 of the 15 seconds
       // and only if none is pausing, so this method never pauses two at once. The countdown is
       // redrawn either way.
       if (this.directionChangeCountdown <= 0)
       {
           if (this.runningForSeconds < this.runDuration * 0.8f && isPausingCount == 0)
           {
               // Random.Range with ints leaves out the upper bound, giving an index of 0 to 2.
               Rotator rotator = this.rotators[UnityEngine.Random.Range(0, this.rotators.Length)];
               if (rotator.getState() == Rotator.State.RUNNING)
               {
                   rotator.pause();
               }
           }

           this.resetDirectionChangeCountdown();
       }
    }

    private void resetDirectionChangeCountdown()
    {
        this.directionChangeCountdown = Utility.expovariate(20f);
    }

    protected override void onConditionChanged(Condition previousCondition)
    {
        base.onConditionChanged(previousCondition);

        if (this.breakReason == BreakReason.CONTROL_FAILURE)
        {
            if (this.condition == Condition.BROKEN)
            {
                // A control-failure breakdown triples each cap to 100, 150 and 300; any other
                // condition restores 33.3, 50 and 100.
                this.outerRotator.setMaxSpeed(100);
                this.middleRotator.setMaxSpeed(150);
                this.innerRotator.setMaxSpeed(300);
            }
            else
            {
                this.outerRotator.setMaxSpeed(outerRotatorMaxSpeed);
                this.middleRotator.setMaxSpeed(middleRotatorMaxSpeed);
                this.innerRotator.setMaxSpeed(100);
            }
        }
    }
}
