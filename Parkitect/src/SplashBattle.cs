/*
 * Keeps the ride's targets in one list. addTarget ignores duplicates, and getTargets returns a
 * single cached read-only view of that list. The ride also hands its targets on when asked for the
 * objects belonging to it, and kills them when it is killed itself.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// The splash battle: boats on a track whose guests shoot water cannons at the targets placed around it (and at the
/// guests watching). The targets belong to the ride.
/// </summary>
public class SplashBattle : TrackedRide
{
    /// <summary>
    /// The loops below skip null entries, so a destroyed target left in the list does not stop
    /// them.
    /// </summary>
    private readonly List<SplashBattleTarget> targets = new List<SplashBattleTarget>();

    /// <summary>
    /// Made once on first request, as a wrapper over targets, so later adds and removes show
    /// through it without a new view.
    /// </summary>
    private ReadOnlyCollection<SplashBattleTarget> targetsReadOnly;

    protected override void Reset()
    {
        base.Reset();
        categoryTag = "Attractions/Water Rides";
    }

    public void addTarget(SplashBattleTarget target)
    {
        if (!targets.Contains(target))
        {
            targets.Add(target);
        }
    }

    public void removeTarget(SplashBattleTarget target)
    {
        // Removes only the first match; a target that is not in the list leaves it unchanged.
        targets.Remove(target);
    }

    public IList<SplashBattleTarget> getTargets()
    {
        if (targetsReadOnly == null)
        {
            targetsReadOnly = targets.AsReadOnly();
        }

        return targetsReadOnly;
    }

    public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
    {
        base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
        foreach (SplashBattleTarget target in targets)
        {
            if (target != null)
            {
                target.retrieveObjectsBelongingToThis(objectsBelongingToThis);
            }
        }
    }

    protected override void onKill()
    {
        base.onKill();
        for (int i = targets.Count - 1; i >= 0; i--)
        {
            if (targets[i] != null)
            {
                targets[i].Kill();
            }
        }

        // Drops every entry left, null ones included, so the killed ride holds no references to
        // its targets.
        targets.Clear();
    }
}
