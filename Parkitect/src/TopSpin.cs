/*
 * Runs a ride whose main axis accelerates around its Z axis, turns for a set number of revolutions
 * and then eases back to rest, while the seat axis follows a movement pattern picked at random
 * each revolution. onStartRide lowers the loading ramp by coroutine and resets the rotation total
 * and the pattern. tick drives the STARTING, RUNNING and SLOW_DOWN states, then applies the
 * current pattern and adds this frame's rotation to currentRotation. That total counts degrees
 * over the whole run, including acceleration, and decides when to slow down. shouldLetGuestsOut
 * opens once the slowdown brings main axis speed to zero, and the ramp is raised again at that
 * point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Topspin
/// </summary>
public class TopSpin : RotationRide
{
    private enum Pattern
    {
        STAY_VERTICAL,
        STAY_TILTED_FORWARD,
        BIG_LOOP,
        BIG_LOOP_INVERTED,
        ROTATE,
        ROTATE_INVERTED
    }

    private enum State
    {
        STARTING,
        RUNNING,
        SLOW_DOWN
    }

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float mainAxisSpeed;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float currentRotation;

    /// <summary>
    /// Not serialized, so after loading it starts as STAY_VERTICAL, the first enum value.
    /// </summary>
    private Pattern pattern;
    private int accelerationSpeed = 16;
    private float maxSpeed = 80;

    /// <summary>
    /// Default of 10 rounds; slowdown starts after 9.5 revolutions, which is 3420 degrees.
    /// </summary>
    [Serialized] [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(10);

    public Transform mainAxis, seatAxis, ramp;
    public CaldavoEvent changeDirectionSound;

    protected override void Awake()
    {
        base.Awake();
        this.addAttractionSetting(this.roundSettings);
    }

    public override void Initialize()
    {
        base.Initialize();
        // The ramp is only raised on initialization while the serialized rotation total is zero.
        if (this.currentRotation == 0)
        {
            this.StartCoroutine(this.raiseRamp());
        }
    }

    public override void onStartRide()
    {
        base.onStartRide();
        this.StartCoroutine(this.lowerRamp());
        this.currentState = State.STARTING;
        this.pattern = Pattern.STAY_VERTICAL;
        this.currentRotation = 0;
        this.triggerAccelerateSound();
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }

        // Taken from last frame's speed before STARTING changes it; SLOW_DOWN recomputes it after
        // its own speed update.
        float rotationThisFrame = this.mainAxisSpeed * Time.deltaTime;

        if (this.currentState == State.STARTING)
        {
            if (this.mainAxisSpeed < this.maxSpeed)
            {
                // Speed climbs 16 degrees per second every second, so reaching 80 takes about 5
                // seconds; the switch to RUNNING happens on the first frame at or above 80.
                this.mainAxisSpeed += Time.deltaTime * this.accelerationSpeed;
            }
            else
            {
                this.currentState = State.RUNNING;
            }

            this.mainAxis.Rotate(Vector3.forward, rotationThisFrame);
        }
        else if (this.currentState == State.RUNNING)
        {
            // Euler Z always reads 0 to 360, so the inner check fires on the frame whose step
            // would carry the axis past 360, once per revolution.
            if (this.mainAxis.localEulerAngles.z < 360)
            {
                if (this.mainAxis.localEulerAngles.z + rotationThisFrame > 360)
                {
                    Array values = Enum.GetValues(typeof(Pattern));
                    // The integer range 1 to 5 over the six patterns leaves out STAY_VERTICAL,
                    // which is kept for the start and the slowdown.
                    this.pattern = (Pattern) values.GetValue(UnityEngine.Random.Range(1, values.Length));
                    if (!this.isPreview)
                    {
                        this.changeDirectionSound.playFlat(this.transform);
                    }
                }
            }

            // Example: with 10 rounds this triggers at 3420 degrees, and the seats are sent back
            // to vertical for the slowdown.
            if (this.currentRotation / 360 >= this.roundSettings.value - 0.5f)
            {
                this.currentState = State.SLOW_DOWN;
                this.pattern = Pattern.STAY_VERTICAL;
                this.triggerDecelerateSound();
            }

            this.mainAxis.Rotate(Vector3.forward, rotationThisFrame);
        }
        else if (this.currentState == State.SLOW_DOWN)
        {
            Quaternion targetRotation = Quaternion.AngleAxis(0, Vector3.forward);
            float angle = Quaternion.Angle(this.mainAxis.localRotation, targetRotation);
            // Speed is capped by the angle still left to rest, so it shrinks as the axis closes
            // in; with 30 degrees left, a speed of 80 drops to 30.
            this.mainAxisSpeed = Mathf.Min(this.mainAxisSpeed, angle);
            // The step is at least 1 degree per second, so the axis still reaches rest when the
            // cap gets tiny.
            this.mainAxis.localRotation = Quaternion.RotateTowards(this.mainAxis.localRotation, targetRotation, Mathf.Max(1f, this.mainAxisSpeed) * Time.deltaTime);

            // Keeps currentRotation and the seat patterns in line with the reduced speed.
            rotationThisFrame = this.mainAxisSpeed * Time.deltaTime;

            // Speed only reaches zero once the remaining angle reads zero, which is also the
            // condition for letting guests out.
            if (this.mainAxisSpeed <= 0)
            {
                this.StartCoroutine(this.raiseRamp());
            }
        }

        // Patterns run in every state and use the speed set above.
        this.runPattern();
        this.currentRotation += rotationThisFrame;
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        bool shouldLetGuestsOut = this.currentState == State.SLOW_DOWN && this.mainAxisSpeed <= 0;
        return shouldLetGuestsOut;
    }

    /// <summary>
    /// Lerps from the ramp's current rotation toward -24 degrees with a growing factor. The factor
    /// passes 1 after about a second of frames, and Lerp clamps it, so the last step lands exactly
    /// on the target.
    /// </summary>
    IEnumerator raiseRamp()
    {
       float t = 0;
       while (t < 1)
       {
           t += Time.deltaTime;
           Quaternion targetRotation = Quaternion.AngleAxis(-24, Vector3.forward);
           this.ramp.localRotation = Quaternion.Lerp(this.ramp.localRotation, targetRotation, t);
           yield return null;
       }
    }

    /// <summary>
    /// Same easing as raiseRamp, back to 0 degrees.
    /// </summary>
    IEnumerator lowerRamp()
    {
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime;
            Quaternion targetRotation = Quaternion.AngleAxis(0, Vector3.forward);
            this.ramp.localRotation = Quaternion.Lerp(this.ramp.localRotation, targetRotation, t);
            yield return null;
        }
    }

    private void runPattern()
    {
        switch (this.pattern)
        {
            case Pattern.STAY_VERTICAL:
                this.patternStayVertical();
                break;
            case Pattern.STAY_TILTED_FORWARD:
                this.patternStayTiltedForward();
                break;
            case Pattern.BIG_LOOP:
                this.patternBigLoop();
                break;
            case Pattern.BIG_LOOP_INVERTED:
                this.patternBigLoopInverted();
                break;
            case Pattern.ROTATE:
                this.patternRotate();
                break;
            case Pattern.ROTATE_INVERTED:
                this.patternRotateInverted();
                break;
        }
    }

    /// <summary>
    /// Moves the seat's world Z angle toward 0, so the seats stay upright while the main axis
    /// turns. The step rate is the remaining gap capped at 80 and floored at 1, plus main axis
    /// speed: 100 degrees off at speed 80 gives 160 degrees per second.
    /// </summary>
    private void patternStayVertical()
    {
        float target = 0;
        Vector3 euler = this.seatAxis.eulerAngles;
        float r = Mathf.DeltaAngle(euler.z, target);
        float v2 = Mathf.Min(80, Mathf.Abs(r));
        euler.z = Mathf.MoveTowardsAngle(euler.z, target, (Mathf.Max(1, v2) + this.mainAxisSpeed) * Time.deltaTime);
        this.seatAxis.eulerAngles = euler;
    }

    /// <summary>
    /// Same rule as patternStayVertical, but holds the world Z angle at -45.
    /// </summary>
    private void patternStayTiltedForward()
    {
        float target = -45;
        Vector3 euler = this.seatAxis.eulerAngles;
        float r = Mathf.DeltaAngle(euler.z, target);
        float v2 = Mathf.Min(80, Mathf.Abs(r));
        euler.z = Mathf.MoveTowardsAngle(euler.z, target, (Mathf.Max(1, v2) + this.mainAxisSpeed) * Time.deltaTime);
        this.seatAxis.eulerAngles = euler;
    }

    /// <summary>
    /// Works on the local angle, so the seats hold their pose relative to their parent transform
    /// and loop with it.
    /// </summary>
    private void patternBigLoop()
    {
        float target = 0;
        Vector3 euler = this.seatAxis.localEulerAngles;
        float r = Mathf.DeltaAngle(euler.z, target);
        float v2 = Mathf.Min(80, Mathf.Abs(r));
        euler.z = Mathf.MoveTowardsAngle(euler.z, target, (Mathf.Max(1, v2) + this.mainAxisSpeed) * Time.deltaTime);
        this.seatAxis.localEulerAngles = euler;
    }

    /// <summary>
    /// Holds the local angle at 180 degrees, which turns the seats upside down relative to the
    /// parent.
    /// </summary>
    private void patternBigLoopInverted()
    {
        float target = 180;
        Vector3 euler = this.seatAxis.localEulerAngles;
        float r = Mathf.DeltaAngle(euler.z, target);
        float v2 = Mathf.Min(80, Mathf.Abs(r));
        euler.z = Mathf.MoveTowardsAngle(euler.z, target, (Mathf.Max(1, v2) + this.mainAxisSpeed) * Time.deltaTime);
        this.seatAxis.localEulerAngles = euler;
    }

    /// <summary>
    /// Spins the seat axis about its local Z at main axis speed.
    /// </summary>
    private void patternRotate()
    {
        this.seatAxis.transform.Rotate(Vector3.forward, this.mainAxisSpeed * Time.deltaTime);
    }

    private void patternRotateInverted()
    {
        // Spins the other way at twice main axis speed.
        this.seatAxis.transform.Rotate(Vector3.forward, (-1 * 2) * this.mainAxisSpeed * Time.deltaTime);
    }
}
