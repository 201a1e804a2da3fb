/**
 * Implements vandalizing a random attachment
 */

using UnityEngine;

public class VandalizePathAttachmentBehaviour : PersonBehaviour, OnReachNewBlockListener
{
    /// <summary>
    /// The state, chosen attachment, post-smash countdown and animator wait form a small state
    /// machine that tick steps and the smash animation event advances.
    /// </summary>
    private State state;
    private PathAttachment nextAttachmentToVandalize;

    private float waitCountdown;

    private ResultActionWaitForAnimatorNotInOrTransitioningToState waitForSmashEnd;

    #region Behaviour Stuff

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);

        state = State.WALK_TO_OBJECT;
        // Every activation starts by walking to a target with no pending wait, and hooks
        // OnSmashEvent to the guest's smash animation event.
        waitCountdown = 0f;

        ((Guest) person).OnSmashAnimationEvent += OnSmashEvent;
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        // After security has been called, the guest stands still acting innocent for the 8–15
        // countdown set in OnSmashEvent.
        if (waitCountdown > 0) // we just smashed
        {
            waitCountdown -= deltaTime;
            return;
        }

        // After a smash, tick does nothing until the animator has left the smash state; then the
        // wait action is handed back to ExecuteOnMainThread and cleared.
        if (waitForSmashEnd != null)
        {
            if (!waitForSmashEnd.hasResult) return;
            ExecuteOnMainThread.returnActionInstance(waitForSmashEnd);
            waitForSmashEnd = null;
        }

        ExecuteOnMainThread.add<ActionSetAnimatorBool>()
            .set(person.animator, Guest.animationParamIsActingInnocent, false);

        // A new target is chosen only while the person is angry or a vandal and stands on a path;
        // with no target the person goes back to roaming below.
        if (person.Happiness < Person.happinessThresholdIsAngry || person.isVandal)
        {
            if (nextAttachmentToVandalize == null && person.currentBlock is Path)
            {
                Path path = (Path)person.currentBlock;
                nextAttachmentToVandalize = path.getAttachmentToVandalize();
            }
        }

        if (nextAttachmentToVandalize != null)
        {
            switch (state)
            {
                case State.WALK_TO_OBJECT:
                {
                    // Once the guest is within 0.3 of the attachment, the smash animation is
                    // queued with a wait for it to end; the damage itself happens when the
                    // animation fires OnSmashEvent.
                    if (!person.walkedToOnCurrentBlock(nextAttachmentToVandalize.cachedTransform.position, 0.3f)) return;
                    ExecuteOnMainThread.add<ActionAnimatorPlay>()
                        .set(person.animator, Guest.animationSmash);

                    waitForSmashEnd = ExecuteOnMainThread.add<ResultActionWaitForAnimatorNotInOrTransitioningToState>();

                    waitForSmashEnd.set(person.animator, Person.animationLayerIndexBase, Guest.animationSmash, 0.5f);

                    state = State.SMASHING;
                    break;
                }
            }
        }
        else
        {
            person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }
    }

    void OnSmashEvent()
    {
        if (nextAttachmentToVandalize == null) return;

        nextAttachmentToVandalize.vandalize();

        // The happiness reward shrinks with grumpiness: Lerp(0.32, 0.12, g) gives 0.32 at 0, 0.22
        // at 0.5 and 0.12 at 1.
        person.Happiness += Mathf.Lerp(0.32f, 0.12f, person.Grumpiness);

        // Try to run over to a security person

        foreach (Employee securityPatrol in gameController.park.getEmployees())
        {
            // ReSharper disable once CanBeReplacedWithTryCastAndCheckForNull
            if (!(securityPatrol is Security)) continue;

            // Only the first Security employee that is idle, reachable and under 12 units away is
            // called; the loop breaks after giving it a CatchVandalBehaviour aimed at the vandal's
            // current spot.
            if (securityPatrol.isBusy()) continue;

            if (!ConnectivityMapper.Instance.canReachEmployees(securityPatrol.currentPosition, person.currentPosition))
                continue;

            if (Vector3.Distance(securityPatrol.currentPosition, person.currentPosition) >= 12f) continue;

            // Call for security
            waitCountdown = RandomGenerator.Range(8f, 15f);
            
            // Clear the Guest's animations
            person.setAnimationSpeedFromWalkingSpeed(0f);
            person.animator.SetBool(Guest.animationParamIsActingInnocent, true);

            var newBehaviour = securityPatrol.getBehaviour<CatchVandalBehaviour>();
            newBehaviour.position = person.cachedTransform.position;
            newBehaviour.vandal = (Guest) person;
            securityPatrol.changeBehaviour(newBehaviour);

            break;
        }

        // Resetting the state and target lets the next tick pick another attachment on the same
        // path if the guest is still angry.
        state = State.WALK_TO_OBJECT;
        nextAttachmentToVandalize = null;
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();
        ExecuteOnMainThread.add<ActionSetAnimatorBool>()
            .set(person.animator, Guest.animationParamIsActingInnocent, false);

        // Clearing the target and unhooking the smash event keeps a late animation event from
        // vandalizing after the behaviour has ended.
        nextAttachmentToVandalize = null;
        ((Guest) person).OnSmashAnimationEvent -= OnSmashEvent;
    }
    #endregion

    #region OnReachNewBlockListener implements
    public void onReachNewBlock(Person person)
    {
        if (((Guest)person).isBanned)
        {
            return;
        }

        if ((person.Grumpiness > Person.grumpinessThresholdIsVandal && person.Happiness < Person.happinessThresholdIsAngry) || person.isVandal)
        {
            if (person.currentBlock is Path && person.currentBlock.belongsToPark())
            {
                float chance = 1f;
                if (!person.isVandal)
                {
                    // For non-vandals the chance falls with happiness and scales with grumpiness:
                    // happiness 0.08 and grumpiness 1 give (1 − 0.5) × 0.25 = 0.125, and happiness
                    // of 0.16 or more gives no chance. Vandals use a flat 0.75.
                    chance = 1f - person.Happiness / 0.16f;
                    chance *= Mathf.Lerp(0f, 0.25f, person.Grumpiness);
                }
                else
                {
                    chance = 0.75f;
                }

                float lastSecurityPatrolTimeHere = gameController.park.securityPatrolTimes.getLastPatrolTime(person.cachedTransform.position);

                // Recent patrols damp vandalism: the factor climbs from 0.05 right after a patrol
                // to 1 at 165 park-time units and then stays there. A vandal 33 units after a
                // patrol gets 0.75 × 0.24 = 0.18.
                chance *= Mathf.Lerp(0.05f, 1f, (ParkInfo.ParkTime - lastSecurityPatrolTimeHere) / 165f);

                if (RandomGenerator.value > chance) return;

                var path = (Path)person.currentBlock;

                // Skip if there are no attachments to vandalize here
                if (path.getAttachmentToVandalize() == null) return;

                person.instantlyChangeBehaviour<VandalizePathAttachmentBehaviour>();
            }
        }
    }
    #endregion

    public override bool canUseBakedAnimations()
    {
        return false;
    }

    public override string getDescription()
    {
        return I18N.GetString("Vandalizing");
    }

    private enum State
    {
        WALK_TO_OBJECT,
        SMASHING
    }
}
