/*
 * Stops the mechanic and starts the repair animation, waits a time set by the attraction's safety
 * and the mechanic's experience, then asks the main thread to wait until the animator has left the
 * repair state. Only after that does it repair the attraction and, for a Mechanic, count the
 * repair.
 */
using UnityEngine;

/// <summary>
/// The mechanic repairs a broken attraction at its repair box: plays the repair animation for a while (shorter for
/// experienced mechanics), waits for it to end and then repairs the attraction.
/// </summary>
public class RepairAttractionAction : BehaviourTree.Node
{
    private string inAttraction;

    private Person person;

    private Attraction attraction;

    private float remainingDuration;

    private ResultActionWaitForAnimatorNotInOrTransitioningToState waitForRepairEnd;

    public RepairAttractionAction(string inAttraction)
    {
        this.inAttraction = inAttraction;
    }

    public override void initialize(BehaviourTree.DataContext dataContext)
    {
        base.initialize(dataContext);
        person = dataContext.person;
        attraction = dataContext.get<Attraction>(inAttraction);
        // Cleared so a new run creates a fresh wait instead of polling one left from an earlier
        // run.
        waitForRepairEnd = null;

        person.velocity = Vector3.zero;
        person.setAnimationSpeedFromWalkingSpeed(0f);
        ExecuteOnMainThread.add<ActionSetAnimatorTrigger>().set(person.animator, Mechanic.animationTriggerRepairAttraction);

        float experience = 0f;
        Employee employee = person as Employee;
        if (employee != null)
        {
            experience = employee.getNormalizedExperienceLevel();
        }

        float safety = attraction != null ? attraction.getSafety() : 0f;
        // Lerp clamps its factor to 0..1. E.g. safety 0.5 and no experience give 40 × 2 = 80 s;
        // full safety and experience give 20 s. Without an attraction safety counts as 0, though
        // run then fails at once.
        remainingDuration = Mathf.Lerp(60f, 20f, safety) * Mathf.Lerp(2f, 1f, experience);
    }

    protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        if (attraction == null)
        {
            return BehaviourTree.Node.Result.FAILED;
        }

        remainingDuration -= deltaTime;
        if (remainingDuration > 0f)
        {
            return BehaviourTree.Node.Result.RUNNING;
        }

        if (waitForRepairEnd == null)
        {
            // Created once, when the timer has run out, and polled on later ticks until it has a
            // result.
            waitForRepairEnd = ExecuteOnMainThread.add<ResultActionWaitForAnimatorNotInOrTransitioningToState>();
            waitForRepairEnd.set(person.animator, Mechanic.animationLayerIndexOneOffAnimations, Mechanic.animationRepairingAttraction, 0.5f);
        }

        if (!waitForRepairEnd.hasResult)
        {
            return BehaviourTree.Node.Result.RUNNING;
        }

        // The pooled instance is handed back and the field cleared so it isn't polled again.
        ExecuteOnMainThread.returnActionInstance(waitForRepairEnd);
        waitForRepairEnd = null;

        attraction.repair();

        Mechanic mechanic = person as Mechanic;
        if (mechanic != null)
        {
            mechanic.raiseRidesRepaired();
        }

        return BehaviourTree.Node.Result.SUCCESS;
    }
}
