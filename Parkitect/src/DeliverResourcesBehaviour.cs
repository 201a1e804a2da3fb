/*
 * Carries a resource delivery from its pickup point to its destination. The tree paths to the
 * pickup position and picks the item up. Only after that does setDeliverToPosition write the
 * destination into the data context, so the second path search runs after pickup. On finish, a
 * Handyman's delivery is queued for main-thread handling and the person turns around. On failure
 * after pickup, the person thinks they can't reach the destination and a global notification may
 * be raised. Leaving the behaviour while still carrying the delivery queues a reset of it.
 */
using System;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Events;

public class DeliverResourcesBehaviour : ExecuteJobBehaviour
{
	/// <summary>
	/// Set once the pickup action succeeds. onFailed uses it to tell a failure after pickup from
	/// one before it.
	/// </summary>
	private bool pickedUpItem;

	public DeliverResourcesBehaviour()
	{
	}

	protected override BehaviourTree.Node setupTree()
	{
		return new BehaviourTree.Sequence(new BehaviourTree.Node[]
		{
			new FindBlockPathAction("deliveryPosition", "path", true),
			new FollowBlockPathAction("path"),
			new WalkToPositionAction("deliveryPosition", 0.2f, false),
			new PickupItemAction("delivery").withSuccessHandler(new BehaviourTree.Node.OnSuccessHandler(this.setDeliverToPosition)),
			new FindBlockPathAction("deliverToPosition", "path", true),
			new FollowBlockPathAction("path")
		});
	}

	protected override void Initialize(bool isDeserialized)
	{
		base.Initialize(isDeserialized);
		// Cleared on each initialize, so it starts false whether or not the behaviour was
		// deserialized.
		this.pickedUpItem = false;
		ResourceDelivery resourceDelivery = (this.job as DeliveryJob).resourceDelivery;
		this.dataContext.set("deliveryPosition", resourceDelivery.getPickupPosition());
		this.dataContext.set("delivery", resourceDelivery);
	}

	protected override void onFailed()
	{
		base.onFailed();
		if (this.pickedUpItem)
		{
			ResourceDelivery resourceDelivery = (this.job as DeliveryJob).resourceDelivery;
			if (resourceDelivery != null)
			{
				this.person.think(new Thought(GlobalStrings.getCantReachString(resourceDelivery.deliverTo.getCustomizedColorizedName()), Thought.Emotion.NEUTRAL, resourceDelivery.deliverTo));
				string text = "CantDeliverDelivery";
				// The key is a fixed string, so all failures share one 600 cooldown and at most
				// one notification is raised within that window.
				if (!NotificationBar.Instance.global.hasCooldownOn(text, 600f))
				{
					ExecuteOnMainThread.add<ActionTriggerGlobalNotification>().set(text, new global::Parkitect.UI.Notification(I18N.GetString("{0} can't deliver resources to {1}.", new object[]
					{
						this.person.getNameForUI(),
						resourceDelivery.deliverTo.getCustomizedColorizedName()
					}), I18N.GetString("Make sure there is a path leading to the destination of this delivery."), global::Parkitect.UI.Notification.Type.DEFAULT, new Vector3?(resourceDelivery.getPickupPosition())));
				}
			}
		}
	}

	private void setDeliverToPosition()
	{
		this.pickedUpItem = true;
		ResourceDelivery resourceDelivery = (this.job as DeliveryJob).resourceDelivery;
		this.dataContext.set("deliverToPosition", resourceDelivery.deliverTo.centerPosition);
	}

	private void deliverToShop()
	{
		ResourceDelivery resourceDelivery = (this.job as DeliveryJob).resourceDelivery;
		resourceDelivery.deliverTo.onReceiveResourceDelivery(resourceDelivery);
		if (this.person.isVisible)
		{
			ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(ScriptableSingleton<SoundAssetManager>.Instance.haulerDeliverCrate, this.person.cachedTransform.linkedTransform, false);
		}
	}

	protected override void onFinished()
	{
		// Only a Handyman hands the delivery over here; for any other person type only the base
		// onFinished runs.
		Handyman handyman = this.person as Handyman;
		if (handyman != null)
		{
			ResourceDelivery resourceDelivery = (this.job as DeliveryJob).resourceDelivery;
			ExecuteOnMainThread.add<ActionDeliverDelivery>().set(handyman, resourceDelivery);
		}
		base.onFinished();
	}

	protected override void startNextBehaviourOnFinished()
	{
		// After finishing, the person turns around next.
		this.person.instantlyChangeBehaviour<TurnAroundBehaviour>();
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		base.onChangeAwayFromThisBehaviour();
		// If the delivery is still in the person's inventory when the behaviour changes, a
		// main-thread action resets it.
		if (this.job != null)
		{
			ResourceDelivery resourceDelivery = (this.job as DeliveryJob).resourceDelivery;
			if (this.person.isInInventory(resourceDelivery))
			{
				ExecuteOnMainThread.add<ActionResetDelivery>().set(this.person, resourceDelivery);
			}
		}
	}

	public override PersonStatus getStatus()
	{
		PersonStatus status = base.getStatus();
		status.buttons = new PersonStatusButton[]
		{
			new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, new UnityAction(this.panToShop))
		};
		return status;
	}

	private void panToShop()
	{
		ResourceDelivery resourceDelivery = (this.job as DeliveryJob).resourceDelivery;
		this.gameController.cameraController.panTo(resourceDelivery.deliverTo.centerPosition, false);
	}

	public override string getDescription()
	{
		ResourceDelivery resourceDelivery = (this.job as DeliveryJob).resourceDelivery;
		return I18N.GetString("Delivering {0} to {1}", new object[]
		{
			resourceDelivery.resource.getColorizedName(),
			resourceDelivery.deliverTo.getCustomizedColorizedName()
		});
	}
}
