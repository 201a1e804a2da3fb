using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An employee in a costume who wanders the park and now and then performs for the guests around (EntertainBehaviour),
/// which raises their immersion.
/// </summary>
public class Entertainer : Employee
{
    /// <summary>
    /// Cooldown key shared by triggerLongTermPlan's check and set.
    /// </summary>
    private static readonly string COOLDOWN_ENTERTAIN = "Entertain";

    [NonSerialized]
    public static readonly int animationEntertaining = Animator.StringToHash("Base Layer.Entertaining");

    /// <summary>
    /// Guests this close (flat distance) see the performance.
    /// </summary>
    private const float entertainRange = 2.5f;

    /// <summary>
    /// Seconds after a performance before the next one.
    /// </summary>
    private const int entertainPause = 20;

    /// <summary>
    /// A guest enjoys a performance only once in this many seconds (EntertainBehaviour checks the same).
    /// </summary>
    private const float guestEntertainCooldown = 120f;

    [Serialized, DontSerializeIn(SerializationContext.Context.Scenario)]
    public int guestsEntertained { get; private set; }

    /// <summary>
    /// The guests near the entertainer when the performance starts.
    /// </summary>
    [NonSerialized]
    public List<Person> guestsWithinEntertainRangeList = new List<Person>();

    protected override void setupRequiredBehaviours()
    {
        getBehaviour<EntertainBehaviour>();
    }

    public void raiseGuestsEntertained()
    {
        guestsEntertained++;
        raiseOnCompletedTasksStatChanged();
    }

    /// <summary>
    /// Besides what every employee decides: starts a performance when guests who haven't seen one lately are around.
    /// </summary>
    public override void triggerLongTermPlan()
    {
        base.triggerLongTermPlan();

        // No performance while busy, too tired, or within the pause after the last one.
        if (isBusy() || isTooTiredToWork() || hasCooldownOn(COOLDOWN_ENTERTAIN))
        {
            return;
        }

        if (findGuestsWithinEntertainRange())
        {
            // The pause is set when the performance starts, so it runs alongside the performance
            // rather than after it.
            setCooldownOn(COOLDOWN_ENTERTAIN, entertainPause);
            instantlyChangeBehaviour<EntertainBehaviour>();
        }
    }

    /// <summary>
    /// Fills guestsWithinEntertainRangeList; true if one of them would enjoy a performance now.
    /// </summary>
    private bool findGuestsWithinEntertainRange()
    {
        // Refilled on every search, so the list only holds guests from the latest check.
        guestsWithinEntertainRangeList.Clear();

        bool anyoneToEntertain = false;
        foreach (Guest guest in gameController.park.getGuests())
        {
            Vector3 offset = guest.currentPosition - currentPosition;
            // Guests more than one terrain step above or below are skipped, so those on another
            // level don't count.
            if (Mathf.Abs(offset.y) > LandPatch.TERRAIN_STEP_HEIGHT)
            {
                continue;
            }

            offset.y = 0;
            // Squared distances avoid a square root: within 2.5 means sqrMagnitude at most 6.25.
            if (offset.sqrMagnitude > entertainRange * entertainRange)
            {
                continue;
            }

            // Every guest in range is listed, even those still on cooldown. Only the return value
            // depends on the cooldown.
            guestsWithinEntertainRangeList.Add(guest);

            // A guest entertained at park time 100 counts again from 220 on.
            if (guest.lastEntertainedTime + guestEntertainCooldown <= ParkInfo.ParkTime)
            {
                anyoneToEntertain = true;
            }
        }

        return anyoneToEntertain;
    }

    public override string getCompletedTasksString()
    {
        return I18N.GetString("Guests entertained: {0}", TextUtility.formatNumber(guestsEntertained));
    }

    public override float calculateExperienceLevel()
    {
        return Mathf.Pow(guestsEntertained * 0.1f + trainingUnitsReceived * 10f, tirednessThresholdIsTired) * 0.4f;
    }

    public override float calculateTrainingUnitsRequiredForNextLevel()
    {
        // Experience wanted for the next level, minus what entertained guests and training already
        // give, expressed in training units worth 10 each.
        return (Mathf.Pow((experienceLevel + 1) / 0.4f, 1f / 0.7f) - guestsEntertained * 0.1f - trainingUnitsReceived * 10f) / 10f;
    }

    public override string getJobName()
    {
        return I18N.GetString("Entertainer");
    }
}
