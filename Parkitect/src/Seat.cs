using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A seat at one transform of a bench, ride or vehicle. It is free, reserved for a person on the
/// way, or occupied. Only the occupant and the reservation are saved; the transform comes from the
/// prefab again.
/// </summary>
public class Seat : SerializedRawObject
{
	public delegate void OnOccupiedChangedHandler(Seat seat);

	public event OnOccupiedChangedHandler OnOccupiedChanged;

	public Transform transform { get; private set; }

	public CachedTransform cachedTransform { get; private set; }

	[SerializedReference] public Person occupiedByPerson { get; private set; } = null;

	[Serialized] [DontSerializeIfValue(false)] private bool reserved = false;

	public override bool canBeReferenced()
	{
		return true;
	}

	private SittingType __sittingType;

	// How the people animate when sitting on their seat
	public SittingType sittingType
	{
		get { return __sittingType; }
		set
		{
			__sittingType = value;
			// Re-applies the animation only while the occupant is actually seated here.
			if (occupiedByPerson != null && occupiedByPerson.SittingOn == this)
			{
				setAnimatorValues(occupiedByPerson, occupiedByPerson.animator, occupiedByPerson.rightHand.IsCarryingItemInHand);
			}
		}
	}

	//determines which animation is used when people sit and stand
	public enum SittingType
	{
		/// <summary>
		/// The numeric values reach the animator's sitting-type parameter as floats. BENCH sends a
		/// random value from 0 to 4 instead.
		/// </summary>
		BENCH = 0,
		NORMAL_RIDE = 4,
		FLAT = 5,
		HORSE = 6,
		CAR = 7,
		PEDALING = 8,
		MONORAIL_COASTER = 9,
		STAND_NORMAL = 1000
	}

	/// <summary>
	/// True if a person is sitting on this seat or walking to this seat.
	/// </summary>
	public bool isOccupied
	{
		get
		{
			// The reservation covers the walk to the seat, before beOccupied sets the person.
			return this.reserved || this.occupiedByPerson != null;
		}
	}

	public void setTransform(Transform transform, bool synchronize = false)
	{
		this.transform = transform;
		cachedTransform = new CachedTransform(transform);
		if (synchronize)
		{
			CachedTransformSynchronizer.Instance.add(cachedTransform);
		}
	}

	public void kill()
	{
		cachedTransform.kill();
	}

	private HappyBot happyBot;

	public void addHappyBot()
	{
		HappyBot happyBotGO = ScriptableSingleton<AssetManager>.Instance.happyBot;
		// At most one bot per seat, and only on a free seat that has a transform.
		if (happyBot != null || happyBotGO == null || isOccupied || transform == null)
			return;
		happyBot = UnityEngine.Object.Instantiate(happyBotGO);
		happyBot.sitDownOn(this);
	}

	public void removeHappyBot()
	{
		if (happyBot != null)
			UnityEngine.Object.Destroy(happyBot.gameObject);
		happyBot = null;
	}
	
	public void reserve()
	{
		this.reserved = true;
	}
	
	public virtual void beOccupied(Person person)
	{
		// Leaves the reservation set; only beFreed clears both.
		this.occupiedByPerson = person;
		if (this.OnOccupiedChanged != null)
			this.OnOccupiedChanged(this);
	}

	public virtual void beFreed()
	{
		this.reserved = false;
		if (this.occupiedByPerson != null)
		{
			// The reference is cleared before standUp, so the seat already reads as free while the
			// person stands up.
			Person p = this.occupiedByPerson;
			this.occupiedByPerson = null;
			p.standUp();
		}
	}

	/// <summary>
	/// Sets the correct sitting type for the person animator
	/// </summary>
	/// <param name="animator">The animator.</param>
	public void setAnimatorValues(Person person, Animator animator, bool IsCarryingItemInRightHand)
	{
		// Standing - shouldn't be set to sitting
		if (sittingType == SittingType.STAND_NORMAL)
		{
			if(person != null)
				person.setAnimationSpeedFromWalkingSpeed(0.0f);

			animator.SetFloat(Person.animationParamWalkingSpeed, 0f);
			animator.ResetTrigger(Person.animationTriggerSitDown);
		}
		else if (sittingType == SittingType.BENCH)
		{
			int min = 0;

			// if carrying a thing in right hand the extreme bottom of the animation stack will be out of bounds
			Seating seating = this.transform.GetComponentInParent<Seating>();
			// Range(min, 5) excludes 5: values 0 to 4 need a back rest and a free right hand,
			// otherwise 2 to 4.
			if (IsCarryingItemInRightHand || seating == null || !seating.hasBackRest)
			{
				min = 2;
			}

			int random = UnityEngine.Random.Range(min, 5);
			animator.SetFloat(Person.animationParamSittingType, random);
		}
		else
		{
			animator.SetFloat(Person.animationParamSittingType, (float)sittingType);
		}

		// Set the animator values
		if (sittingType != SittingType.STAND_NORMAL) {
		  animator.ResetTrigger(Person.animationTriggerStandUp);
		  animator.SetTrigger(Person.animationTriggerSitDown);
		}
	}
	
	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		// Deferred until every object is loaded, so occupiedByPerson, saved as a reference, is
		// resolved. The cached transform is read before the person is placed on it.
		Deserializer.Instance.addAfterDeserializationHandler(delegate
		{
			if (occupiedByPerson != null)
			{
				cachedTransform.syncRead(false);
				occupiedByPerson.sitDownOn(this);
			}
		});
	}
}
