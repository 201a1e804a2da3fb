/*
 * Carries a trash bag out of the park for a TransportTrashOutOfParkJob. The tree paths to the bag,
 * picks it up, gets the available trash dumps and walks to one to toss the bag there. Nodes pass
 * data through dataContext keys, and Initialize seeds the bag and its pickup position. Failing
 * after the pickup raises a global notification, and leaving the behaviour with the bag still
 * carried tosses it on the spot.
 */
using UnityEngine;
using Parkitect.UI;

public class TransportTrashOutOfParkBehaviour : ExecuteJobBehaviour
{
    /// <summary>
    /// Set by the pickup node's success handler; it tells onFailed whether the failure came on the
    /// way to the dump.
    /// </summary>
    private bool pickedUpItem = false;

    protected override BehaviourTree.Node setupTree()
    {
        // The "path" key is reused for both the walk to the bag and the walk to the dump.
        return new BehaviourTree.Sequence(
            new FindBlockPathAction("trashBagPosition", "path", true),
            new FollowBlockPathAction("path"),
            new WalkToPositionAction("trashBagPosition", 0.1f),
            new PickupItemAction("trashBag").withSuccessHandler(this.onPickedUpItem),
            new GetAvailableTrashDumpsStackAction("availableDumps"),
            new BehaviourTree.SetupAndAction(
                new PopFromStackAction<Block>("availableDumps", "dump"),
                new BehaviourTree.Sequence(
                    new TurnBlockIntoWalkToPositionAction("dump", "dumpPosition"),
                    new FindBlockPathAction("dumpPosition", "path", true),
                    new FollowBlockPathAction("path"),
                    new TossItemAction("trashBag", Vector3.up)
                )
            )
        );
    }

    protected override void onFailed()
    {
        base.onFailed();

        if (this.pickedUpItem)
        {
            TrashBag bag = (this.job as TransportTrashOutOfParkJob).trashBag;
            if (bag != null)
            {
                string key = "CantReachTrashDump";
                // The shared key limits this notification to one per 600 cooldown across all
                // transporters.
                if (!NotificationBar.Instance.global.hasCooldownOn(key, 600f))
                {
                    ExecuteOnMainThread.add<ActionTriggerGlobalNotification>().set(key,
                        new Notification(I18N.GetString("{0} can't get to the trash dump.", this.person.getNameForUI()), I18N.GetString("Make sure there is a path leading to the trash dump."),
                            Notification.Type.DEFAULT, bag.getPickupPosition()));
                }
            }
        }
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);
        // Reset at each start so a previous run's pickup doesn't affect onFailed.
        this.pickedUpItem = false;

        var transportJob = this.job as TransportTrashOutOfParkJob;
        this.dataContext.set("trashBagPosition", transportJob.trashBag.getPickupPosition());
        this.dataContext.set("trashBag", transportJob.trashBag);
    }

    private void onPickedUpItem()
    {
        this.pickedUpItem = true;
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        if (this.job != null)
        {
            TrashBag trashBag = (this.job as TransportTrashOutOfParkJob).trashBag;
            if (this.person.isInInventory(trashBag))
            {
                // we couldn't reach the target. make sure we toss it somewhere if we left this behaviour early.
                ExecuteOnMainThread.add<ActionTossItem>().set(this.person, trashBag, Vector3.up);
            }
        }
    }

    public override string getDescription()
    {
        return I18N.GetString("Transporting trash");
    }
}
