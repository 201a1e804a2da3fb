/*
 * Behaviour for a carryable object that can be held in a hand, shown or hidden with a scale
 * animation, tossed along an arc or dropped, and picked up again. A dropped item is kept only if
 * it rests on a path block that is not a guest entrance; otherwise it is killed. That check runs
 * at the end of a toss and again in eventStart for items already marked as dropped. hasBeenDropped
 * is serialized for this reason, and during a toss the landing point is saved instead of the
 * mid-air position. Subclasses react through the empty on* callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Item : SerializedMonoBehaviour, IExtractString 
{
	public Hand.Side handSide = Hand.Side.RIGHT;
	[SerializeField] string displayName;
	public CachedTransform cachedTransform { get; private set; }

	[Serialized]
	[DontSerializeIfValue(false)]
	protected bool hasBeenDropped = false;

	public bool interestingToLookAt = false;

	public bool isTwoHanded = false;

	protected Transform handle;
	protected Coroutine hideShowCoroutine = null;
	Coroutine tossCoroutine = null;
	protected bool isBeingKilled = false;

	[NonSerialized] string __colorizedName;
	bool isTossing;
	Vector3 tossPosition;

	protected override void Awake()
	{
		base.Awake();

		cachedTransform = new CachedTransform(this.transform);
		// handle is an optional child named handle; positionToHandle uses it to place that point
		// at the parent's origin.
		handle = this.transform.Find("handle");
	}

	/*
	 *	Item state changing methods
	 *
	 */
	public override void Initialize()
	{
		base.Initialize();

		cachedTransform.syncRead(false);
	}

	public override void eventStart()
	{
		base.eventStart();

		// Skipped mid-toss because animateToss does its own landing check and then finishes with
		// internalOnDropped or Kill.
		if(hasBeenDropped && !isTossing)
		{
			Block block = gameController.park.blockData.getBlock(this.transform.position);
			if(isValidLandingBlock(block))
			{
				onDrop();
			}
			else
			{
				Kill();
			}
		}
	}

	public void positionToHandle(Transform parent)	// also needed when restoring item from zipfile
	{
		if (handle != null)
		{
			// Inverting the handle's local rotation and then translating by its negated local
			// offset puts the handle at the parent's origin, in the parent's orientation.
			this.transform.localRotation = Quaternion.Inverse(handle.localRotation);
			this.transform.localPosition = Vector3.zero;
			this.transform.Translate(-handle.localPosition);
		}
		else
		{
			this.transform.localPosition = Vector3.zero;
			this.transform.localRotation = Quaternion.identity;
		}
	}

	public virtual void show(bool showImmediately = false)
	{
		// Acts only if a show or hide animation is running or the object is inactive, so repeated
		// calls on a visible item do nothing.
		if (hideShowCoroutine != null || !gameObject.activeSelf)
		{
			if (hideShowCoroutine != null)
			{
				StopCoroutine(hideShowCoroutine);
				hideShowCoroutine = null;
			}

			gameObject.SetActive(true);

			// A coroutine can only start on an object that is active in the hierarchy; otherwise
			// the item appears at its current scale without animating.
			if (!showImmediately && gameObject.activeInHierarchy)
			{
				hideShowCoroutine = StartCoroutine(animateShow());
			}
			onShow();
		}
	}

	public virtual void hide(bool hideImmediately = false)
	{
		// Ignored during an animated kill so the kill animation is not replaced.
		if (!isBeingKilled && gameObject.activeSelf)
		{
			if (hideShowCoroutine != null)
			{
				StopCoroutine(hideShowCoroutine);
				hideShowCoroutine = null;
			}

			if (!hideImmediately && gameObject.activeInHierarchy)
			{
				hideShowCoroutine = StartCoroutine(animateHide(false));
			} else
			{
				gameObject.SetActive(false);
				transform.localScale = Vector3.one;
			}

			onHide();
		}
	}

	public void animatedKill()
	{		
		isBeingKilled = true;
		var renderer = this.gameObject.GetComponent<Renderer>();
		// Inactive or unseen items are killed at once, since nobody would see the shrink.
		if (!gameObject.activeInHierarchy || (renderer != null && !renderer.isVisible))
		{
			Kill();
		} else
		{
			StopAllCoroutines();
			StartCoroutine(animateHide(true));
		}
	}

	public virtual Vector3 getPickupPosition()
	{
		return cachedTransform.position;
	}

	protected IEnumerator animateShow()
	{
		float t = 0;
		while (t < 1)
		{
			t = Mathf.Clamp01(t + Time.deltaTime * 3);
			transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t);
			yield return null;
		}
	}

	protected IEnumerator animateHide(bool kill)
	{
		Vector3 startScale = transform.localScale;
		Vector3 targetScale = getAnimateHideTargetScale();
		float t = 0;
		while (t < 1)
		{
			t = Mathf.Clamp01(t + Time.deltaTime * 3);
			transform.localScale = Vector3.Lerp(startScale, targetScale, t);
			yield return null;
		}

		if (kill)
		{
			Kill();
		} else
		{
			gameObject.SetActive(false);
			// Restores the pre-hide scale so the item looks normal when it is reactivated.
			transform.localScale = startScale;
		}
	}

	protected virtual Vector3 getAnimateHideTargetScale()
	{
		return Vector3.zero;
	}

	public void toss(Vector3 to, bool killWhenDone = false)
	{
		if (tossCoroutine != null)
		{
			StopCoroutine(tossCoroutine);
			tossCoroutine = null;
		}

		tossCoroutine = StartCoroutine(animateToss(this.transform.position, to, Vector3.one, killWhenDone));
	}

	public void toss(Vector3 to, Vector3 rotationAxis, bool killWhenDone = false)
	{
		if (tossCoroutine != null)
		{
			StopCoroutine(tossCoroutine);
			tossCoroutine = null;
		}

		tossCoroutine = StartCoroutine(animateToss(this.transform.position, to, rotationAxis, killWhenDone));
	}

	IEnumerator animateToss(Vector3 from, Vector3 to, Vector3 rotationAxis, bool killWhenDone = false)
	{
		Block block = gameController.park.blockData.getBlock(to);
		if (block != null)
		{
			// Lifts the target 0.025 above the block's top surface so the item rests on it.
			to.y = block.getTopSideY(to) + 0.025f;
		}

		isTossing = true;
		tossPosition = to;

		// An invalid landing spot forces a kill, and items that will be killed are left out of
		// serialization.
		killWhenDone |= !isValidLandingBlock(block);
		dontSerialize |= killWhenDone;	// to not break existing collectables when updating parkitect

		if (!killWhenDone)
		{
			hasBeenDropped = true;
		}

		float dist = Vector3.Distance(from, to);
		Vector3 rotation = rotationAxis;
		rotation.x *= UnityEngine.Random.value * 270;
		rotation.y *= UnityEngine.Random.value * 270;
		rotation.z *= UnityEngine.Random.value * 270;

		var t = 0f;
		while (t < 1f)
		{
			// Progress per second is 1/dist, so the flight takes about dist seconds: a 2-unit toss
			// lasts roughly 2 s, and a zero distance finishes in one frame.
			t = Mathf.Clamp01(t + Time.deltaTime / dist);

			var x = Mathf.Lerp(from.x, to.x, t);
			var z = Mathf.Lerp(from.z, to.z, t);
			float yProgress = Mathf.Lerp(-dist, dist, t);
			// Adds the parabola dist² − p², with p running from −dist to dist. It is zero at both
			// ends and peaks at dist² halfway; for dist 2 the arc rises 4 units above the straight
			// line.
			var y = Mathf.Lerp(from.y, to.y, t) + (-Mathf.Pow(yProgress, 2) + Mathf.Pow(dist, 2));

			transform.position = new Vector3(x, y, z);

			transform.Rotate(rotation * Time.deltaTime);

			yield return null;
		}

		if (killWhenDone)
		{
			Kill();
		}
		else
		{
			internalOnDropped();
			isTossing = false;
		}
	}

	public void drop(Vector3 dropPosition)
	{
		Block block = gameController.park.blockData.getBlock(dropPosition);
		if (block != null)
		{
			dropPosition.y = block.getTopSideY(dropPosition) + 0.025f;
		}

		transform.position = dropPosition;

		internalOnDropped();
	}

	public void pickup()
	{
		if (tossCoroutine != null)
		{
			StopCoroutine(tossCoroutine);
			tossCoroutine = null;
		}

		hasBeenDropped = false;

		onPickup();
	}

	private void internalOnDropped()
	{
		hasBeenDropped = true;

		onDrop();
		cachedTransform.syncRead(false);
	}

	protected virtual bool isValidLandingBlock(Block block)
	{
		return block != null && block is Path && !(block is GuestEntrance);
	}

	/*
	 *	Event callbacks
	 */
	protected virtual void onPickup() { }
	protected virtual void onDrop() { }
	public virtual void onPutInHand(Hand hand) { }
	protected virtual void onHide() { }
	protected virtual void onShow() { }

	/* General Info Methods
	 *
	 */
	public override string getName()
	{
		return I18N.GetParticularString("Item", displayName);
	}

	public string getColorizedName()
	{
		// Built on the first call and cached for the item's lifetime.
		if (__colorizedName == null)
			__colorizedName = "<color=#eb33ff>" + getName() + "</color>";

		return __colorizedName;
	}

	public IEnumerable<object> extractString()
	{
		yield return new string[] { "Item", displayName };
	}

	public override Vector3 getPositionForSerialization()
	{
		// A save taken during a toss records the landing point, so on load the item sits at its
		// destination instead of in mid-air.
		if (isTossing)
			return this.tossPosition;
		return base.getPositionForSerialization();
	}
}
