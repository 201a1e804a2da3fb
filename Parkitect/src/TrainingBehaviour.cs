/*
 * Keeps an employee training in a reserved slot of a training room, moving them onto the slot and
 * into a sitting or treadmill pose on the main thread, then raising their experience each tick.
 * Training ends through WalkToTrainingRoomExitBehaviour once they gain a level, reach the maximum
 * level, stop training or lose the room. Leaving releases the slot and queues the stand-up
 * animation.
 */
using System.Collections;
using UnityEngine;

public class TrainingBehaviour : PersonBehaviour
{
    /// <summary>
    /// WalkToTrainingRoomBehaviour sets the room and slot before the switch, and both are
    /// serialized so a loaded game returns to the same seat.
    /// </summary>
    [SerializedReference]
    public TrainingRoom trainingRoom = null;

    [Serialized]
    public int trainingSlotIndex;

    /// <summary>
    /// Hides the base class member of the same name; it is cached in Initialize for use by tick and
    /// getDescription.
    /// </summary>
    new private Employee employee;

    /// <summary>
    /// Non-null only while the sit-down movement coroutine runs; the coroutine clears it when it
    /// completes.
    /// </summary>
    private Coroutine coroutineSitDownTransition = null;

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        if (this.trainingRoom != null)
        {
            this.trainingRoom.reserveTrainingSlotIndex(trainingSlotIndex, this.person as Employee);
        }

        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        if (this.trainingRoom != null)
        {
            trainingRoom.releaseTrainingSlotIndex(this.trainingSlotIndex, this.person as Employee);
        }

        if (this.coroutineSitDownTransition != null)
        {
            // Stopping the coroutine is queued to the main thread like the animator calls below,
            // which swap a pending sit-down for a stand-up.
            ExecuteOnMainThread.add(this.stopSitDownTransition);
        }

        ExecuteOnMainThread.add<ActionResetAnimatorTrigger>().set(this.person.animator, Person.animationTriggerSitDown);
        ExecuteOnMainThread.add<ActionSetAnimatorTrigger>().set(this.person.animator, Person.animationTriggerStandUp);

        base.onChangeAwayFromThisBehaviour();
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        this.employee = person as Employee;

        // Positioning and animator setup touch the Transform and Animator, so they run later on
        // the main thread.
        ExecuteOnMainThread.add(this.start);
    }

    void start()
    {
        // An employee more than 0.01 away from the slot glides into it; a closer one is snapped
        // onto it exactly.
        if (Vector3.Distance(this.trainingRoom.getPositionForTrainingSlot(this.trainingSlotIndex), this.person.cachedTransform.position) > 0.01f)
        {
            this.sitDownTransition();
        }
        else
        {
            this.person.cachedTransform.rotation = this.trainingRoom.getRotationForTrainingSlot(this.trainingSlotIndex);
            this.person.cachedTransform.position = this.trainingRoom.getPositionForTrainingSlot(this.trainingSlotIndex);

            if (!this.trainingRoom.isTrainingSlotTreadmill(this.trainingSlotIndex))
            {
                // Only non-treadmill slots get the sitting offset; treadmill slots use the slot
                // position as it is.
                this.person.cachedTransform.position += this.person.getSittingOffset();
            }
        }

        if (this.trainingRoom.isTrainingSlotTreadmill(this.trainingSlotIndex))
        {
            // Treadmills play the walk animation at speed 1. Other slots set sitting type 2 and
            // trigger SitDown after clearing any pending StandUp.
            this.person.setAnimationSpeedFromWalkingSpeed(1);
        }
        else
        {
            this.person.animator.SetFloat(Person.animationParamSittingType, 2);
            this.person.animator.ResetTrigger(Person.animationTriggerStandUp);
            this.person.animator.SetTrigger(Person.animationTriggerSitDown);
            this.person.setAnimationSpeedFromWalkingSpeed(0);
        }
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        if (employee.experienceLevel >= employee.getMaxExperienceLevel() || !employee.isTraining)
        {
            this.person.instantlyChangeBehaviour<WalkToTrainingRoomExitBehaviour>();
            return;
        }

        // Tiredness falls by 0.1/90 = 1/900 per second, twenty times slower than in
        // TakeBreakBehaviour.
        employee.Tiredness += deltaTime * (-1f / 90f) * 0.1f;

        var oldLevel = employee.experienceLevel;
        // Each second adds 1/300 of a training unit, so one unit takes 300 seconds. The session
        // ends at the first rise in level.
        employee.receiveTraining(deltaTime / 300f);
        if (employee.experienceLevel > oldLevel)
        {
            employee.setIsTraining(false);
            this.person.instantlyChangeBehaviour<WalkToTrainingRoomExitBehaviour>();
            return;
        }

        if (this.trainingRoom == null)
        {
            this.person.instantlyChangeBehaviour<WalkToTrainingRoomExitBehaviour>();
            return;
        }
    }

    void sitDownTransition()
    {
        this.coroutineSitDownTransition = person.StartCoroutine(this.animateSitDownTransition());
    }

    void stopSitDownTransition()
    {
        if (this.coroutineSitDownTransition != null)
        {
            this.person.StopCoroutine(this.coroutineSitDownTransition);
            this.coroutineSitDownTransition = null;
        }
    }

    IEnumerator animateSitDownTransition()
    {
        float t = 0;

        Quaternion startRotation = this.person.cachedTransform.rotation;
        Quaternion targetRotation = this.trainingRoom.getRotationForTrainingSlot(this.trainingSlotIndex);
        Vector3 startPosition = this.person.cachedTransform.position;

        Vector3 endPosition = this.trainingRoom.getPositionForTrainingSlot(this.trainingSlotIndex);
        if (!this.trainingRoom.isTrainingSlotTreadmill(this.trainingSlotIndex))
        {
            endPosition += this.person.getSittingOffset();
        }

        while (t < 1)
        {
            // t rises by deltaTime/0.56 each frame, so the glide lasts about 0.56 seconds, for
            // example about 34 frames at 60 frames per second.
            t = Mathf.Clamp01(t + Time.deltaTime / 0.56f);

            person.cachedTransform.rotation = Quaternion.Lerp(startRotation, targetRotation, t);
            person.cachedTransform.position = Vector3.Lerp(startPosition, endPosition, t);

            yield return null;
        }

        this.coroutineSitDownTransition = null;
    }

    public override string getDescription()
    {
        // Shows the remaining time as units required × 300 seconds; for example, 0.5 units
        // displays as 150 seconds.
        return I18N.GetString("Training") + " - "
               + TextUtility.formatTime(Mathf.RoundToInt(this.employee.calculateTrainingUnitsRequiredForNextLevel() * 300f));
    }
}
