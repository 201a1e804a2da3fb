using UnityEngine;

/// <summary>
/// Swings a transform of a flat ride back and forth around an axis: start() lets the swing grow to its full angle over
/// one period, stop() lets it die down over one period until the transform is back in its initial orientation.
/// Its motion is saved with the ride; Initialize() hooks it up to the transform again after loading.
/// </summary>
public class Pendulum : SerializedRawObject
{
    public enum State
    {
        STOPPED,
        STARTING,
        RUNNING,
        STOPPING
    }

    public delegate void OnStateChangedHandler(Pendulum pendulum);

    public event OnStateChangedHandler OnStateChanged;

    public Transform axis { get; private set; }

    private Quaternion initialRotation = Quaternion.identity;

    private float maxAngle;

    // seconds for one full swing there and back
    private float period = 1f;

    [Serialized]
    private State state = State.STOPPED;

    [Serialized]
    private float amplitude;

    [Serialized]
    private float phase;

    public void Initialize(Transform axis, float maxAngle, float period)
    {
        this.axis = axis;
        this.maxAngle = maxAngle;
        // Lower bound keeps the divisions in tick() from dividing by zero.
        this.period = Mathf.Max(0.001f, period);
        // The swing is applied relative to whatever local rotation the axis has when this runs.
        initialRotation = axis.localRotation;
        applyRotation();
    }

    public void start()
    {
        // Starting while STOPPING keeps the current amplitude and phase, so the swing grows again
        // from where it was.
        if (state == State.STARTING || state == State.RUNNING)
        {
            return;
        }

        changeState(State.STARTING);
    }

    public void stop()
    {
        if (state == State.STOPPED || state == State.STOPPING)
        {
            return;
        }

        changeState(State.STOPPING);
    }

    public void tick(float deltaTime)
    {
        if (state == State.STOPPED)
        {
            return;
        }

        // Advances by one full cycle per period and wraps to [0, 2π), so the phase doesn't grow
        // without bound in the save.
        phase = Mathf.Repeat(phase + 2f * Mathf.PI * deltaTime / period, 2f * Mathf.PI);
        // The amplitude covers 0 to maxAngle in one period: with maxAngle 30 and period 2 it
        // changes 15 degrees per second, 1.5 per 0.1 s tick.
        float amplitudeChange = maxAngle / period * deltaTime;
        if (state == State.STARTING)
        {
            amplitude = Mathf.Min(maxAngle, amplitude + amplitudeChange);
            if (amplitude >= maxAngle)
            {
                changeState(State.RUNNING);
            }
        }
        else if (state == State.STOPPING)
        {
            amplitude = Mathf.Max(0f, amplitude - amplitudeChange);
            if (amplitude <= 0f)
            {
                // Resetting the phase makes the next start swing out from the initial orientation
                // (sin 0 = 0).
                phase = 0f;
                changeState(State.STOPPED);
            }
        }

        applyRotation();
    }

    public bool isStopped()
    {
        return state == State.STOPPED;
    }

    public State getState()
    {
        return state;
    }

    private void changeState(State newState)
    {
        // The state is set before handlers run, so they see the new state.
        state = newState;
        if (OnStateChanged != null)
        {
            OnStateChanged(this);
        }
    }

    private void applyRotation()
    {
        if (axis != null)
        {
            // Rotates around the axis's local x; amplitude times sin(phase) is the current angle
            // in degrees.
            axis.localRotation = initialRotation * Quaternion.AngleAxis(amplitude * Mathf.Sin(phase), Vector3.right);
        }
    }
}
