/*
 * Holds the item carried in one hand of a person, together with that hand's animator parameter
 * hashes. Replacing or clearing the item queues hide or removal actions through
 * ExecuteOnMainThread; every path except dontCarryAnyItemInHand also calls the person's
 * onChangeCarriedItem so the owner can update attachment and animation.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class Hand {
	public enum Side {
		LEFT,
		RIGHT
	};

	public Hand(Transform transform, Person person, int animationParamIsCarryingItem, int animationParamIsCarryingTool) {
		this.transform = transform;
		this.person = person;
		this.animationParamIsCarryingItem = animationParamIsCarryingItem;
		this.animationParamIsCarryingTool = animationParamIsCarryingTool;
	}

	public Transform transform { get; private set; }
	public int animationParamIsCarryingItem { get; private set; }
	public int animationParamIsCarryingTool { get; private set; }
	public Person person { get; private set; }


	private Item __itemInHand;
	public Item ItemInHand {
		get { return __itemInHand; }
		set {
			if(__itemInHand != value) {

				if(__itemInHand != null) {
					// An item the person still owns is only hidden, while one no longer in the
					// inventory is removed with an animation.
					if(person.isInInventory(__itemInHand)) {
						ExecuteOnMainThread.add<ActionItemHide>().set(__itemInHand, !person.isVisible);
					} else {
						ExecuteOnMainThread.add<ActionItemAnimatedKill>().set(__itemInHand);
					}
				}

				__itemInHand = value;

				person.onChangeCarriedItem(this);
			}
		}
	}

	public bool IsCarryingItemInHand {
		get { return __itemInHand != null; }
	}

	public void dontCarryAnyItemInHand() {
		if(__itemInHand != null) {
			ExecuteOnMainThread.add<ActionItemHide>().set(__itemInHand, !person.isVisible);
			__itemInHand = null;
		}
		// This runs after clearing, so the animator flag is always set to false, even when no item
		// was held.
		ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, animationParamIsCarryingItem, IsCarryingItemInHand);
	}

	public void detachItemWithoutHiding() {
		// The item object is left as it is; only the reference is dropped before the owner is
		// notified.
		__itemInHand = null;
		person.onChangeCarriedItem(this);
	}
}
