/*
 * A block brake that turns a stopped train around by 180°. A car entering while WAITING arms it.
 * getMaxSpeed, called as trains are simulated, acts as the state machine. Once the train's speed
 * drops below 0.1 it switches to TURNING. It then freezes the train's position and swings the
 * train about the segment's midpoint and normal, 15° per second, until 180° is reached and it
 * returns to WAITING. The speed cap is 0 in every state except WAITING.
 */
using UnityEngine;

public class Turntable : BlockBrake
{

    private enum State
    {
        WAITING,
        WAITING_FOR_TRAIN,
        TURNING
    }

    [Serialized]
    private float rotation;

    [Serialized]
    private State state;

    public override float getMaxSpeed(Train train, int trackSegmentIndex)
    {
        if(state == State.WAITING_FOR_TRAIN)
        {
            if(Mathf.Abs(train.velocity) < 0.1f)
            {
                state = State.TURNING;
                // rotation restarts at 0 for each new turn.
                rotation = 0;

            }
        }else if(state == State.TURNING)
        {
            train.freezePosition = true;
            // This uses Time.deltaTime, so a half turn takes 12 s and pauses along with the game.
            rotation += 15f * Time.deltaTime;
            Vector3 position = getPoint(0.5f);
            Quaternion quaternion = Quaternion.AngleAxis(rotation, getNormal(0.5f)) * Quaternion.LookRotation(getTangentPoint(0.5f), -getNormal(0.5f)); 
            Debug.DrawLine(position, position + quaternion * Vector3.forward, Color.yellow);
            // The train keeps its distance from the midpoint and is placed along the rotated
            // forward axis, so it swings around that point.
            train.transform.position = quaternion * Vector3.forward * (train.transform.position - position).magnitude + position;
            train.transform.forward = quaternion * Vector3.forward;

            foreach(Car car in train.cars)
            {
                // Cars are reset to the train's heading so they do not keep their track-following
                // tilt during the turn.
                car.transform.localRotation = Quaternion.identity;
            }

            if(rotation >= 180)
            {
                train.freezePosition = false;
                state = State.WAITING;
            }
        }

        // Any state other than WAITING holds the train with a 0 speed cap.
        if(state != State.WAITING)
        {
            return 0f;
        }
        else
        {
            return base.getMaxSpeed(train, trackSegmentIndex);
        }
    }

    public override void onCarEnters(Train train, int carNumber)
    {
        base.onCarEnters(train, carNumber);
        // Entries during an ongoing wait or turn do not restart it.
        if(state != State.WAITING)
        {
            return;
        }
        state = State.WAITING_FOR_TRAIN;
    }

}
