/*
 * Toilet shop that gets dirty with use and clean when cleaned, and shows a fog particle effect
 * while it needs cleaning. While ObjectEventManager has it enabled, eventUpdate spins a fan and
 * carries out fog refreshes that Initialize, soil and clean flag. Interest and value follow the
 * larger of a person's toilet urgency and nausea.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Toilet : AdmissionShop, IUpdateEvent, IEventedObject
{

	public const float DIRT_RATING_FACTOR = 5f;

	public const float EMPTIED_BLADDERS_UNTIL_SOILED = 100f;

	public Transform fan;

	public GameObject dirtyFogGO;

	private float fanSpeed;

	private ParticleSystem[] dirtyFogParticles;

	/// <summary>
	/// Set when dirtiness may have changed, so eventUpdate refreshes the fog once and not on every
	/// call.
	/// </summary>
	private bool requiresDirtyFogUpdate;

	public override bool canBeCleaned
	{
		get
		{
			return true;
		}
	}

	public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }
    
	public override void Initialize()
	{
		base.Initialize();
		this.requiresDirtyFogUpdate = true;
	}
    
	public void eventUpdate()
	{
		if (this.requiresDirtyFogUpdate)
		{
			this.requiresDirtyFogUpdate = false;
			this.checkEnableDirtyFog();
		}
		// The fan gains 2 per update while open and connected and loses 4 otherwise, clamped to
		// 0–500 degrees per second; from rest it takes 250 updates to reach full speed.
		if (this.opened && this.getConnected().Length > 0)
		{
			this.fanSpeed += 2f;
		}
		else
		{
			this.fanSpeed -= 4f;
		}
		if (this.fanSpeed > 500f)
		{
			this.fanSpeed = 500f;
		}
		if (this.fanSpeed < 0f)
		{
			this.fanSpeed = 0f;
		}
		this.fan.Rotate(Vector3.up, this.fanSpeed * Time.deltaTime);
	}
    
	/// <summary>
	/// Enables or disables this object with ObjectEventManager as its renderer becomes visible or
	/// invisible to cameras.
	/// </summary>
	private void OnBecameVisible()
	{
		ObjectEventManager.enable(this);
	}

	private void OnBecameInvisible()
	{
		ObjectEventManager.disable(this);
	}

	public void soil(float toiletUsageAmount)
	{
		// Each 100 units of usage add 1 to dirtiness, so 25 adds 0.25.
		this.dirtiness += toiletUsageAmount / 100f;
		this.requiresDirtyFogUpdate = true;
	}
    
	public override void clean(float cleanAmount)
	{
		base.clean(cleanAmount);
		this.requiresDirtyFogUpdate = true;
		if (this.isClean())
		{
			EventManager.Instance.RaiseOnToiletCleaned(this);
		}
	}
    
	private void checkEnableDirtyFog()
	{
		// The fog object is created once, the first time cleaning is needed; after that only
		// emission is toggled.
		if (this.requiresCleaning() && this.dirtyFogParticles == null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.dirtyFogGO, base.transform);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			this.dirtyFogParticles = gameObject.GetComponentsInChildren<ParticleSystem>();
		}
		if (this.dirtyFogParticles == null)
		{
			return;
		}
		foreach (ParticleSystem particleSystem in this.dirtyFogParticles)
		{
			ParticleSystem.EmissionModule emission = particleSystem.emission;
			emission.enabled = this.requiresCleaning();
		}
	}

	public override float gaugeInterest(Person person)
	{
		// A person whose urgency is above dirtinessThresholdNeedsCleaning gets full interest,
		// skipping the base calculation.
		if (person.ToiletUrgency > dirtinessThresholdNeedsCleaning)
		{
			return 1f;
		}
		return base.gaugeInterest(person);
	}

	protected override float calculateInterest(Person person)
	{
		float urgency = Mathf.Max(person.ToiletUrgency, person.Nausea);
		if (urgency < 0.25f)
		{
			return 0f;
		}
		// Below an urgency of 0.25, interest is 0. Otherwise clamped urgency is scaled from 1
		// toward the threshold as dirtiness rises, so urgency 0.8 at dirtiness 0 gives 0.8.
		return Mathf.Clamp01(urgency) * Mathf.Lerp(1f, dirtinessThresholdNeedsCleaning, this.dirtiness);
	}

	public override float calculateRealisticValueFor(Person person)
	{
		float urgency = Mathf.Max(person.ToiletUrgency, person.Nausea);
		// The quadratic gives 5 at urgency 1 and about 1.72 at 0.5.
		float realisticValue = 3.125f * urgency * urgency + 1.875f * urgency;
		return this.getIndividuallyAdjustedValue(realisticValue, person);
	}

	public override float calculatePerceivedValueFor(Person person)
	{
		float urgency = Mathf.Max(person.ToiletUrgency, person.Nausea);
		// The cubic gives 1.0 at urgency 0.2, where the quadratic gives 0.5, and 20 at urgency 1;
		// at 0.5 the quadratic's 1.72 beats the cubic's 1.41.
		float perceivedValue = Mathf.Max(this.calculateRealisticValueFor(person), 52.0833f * urgency * urgency * urgency - 43.75f * urgency * urgency + 11.6667f * urgency);
		return this.getIndividuallyAdjustedValue(perceivedValue, person);
	}

	public override float getMinWalkRange()
	{
		return 0.4f;
	}

	public override float getMaxWalkRange()
	{
		return 0.6f;
	}

	public bool isFull()
	{
		// Counts as full with 10 or more people on the block.
		return this.PeopleOnBlock >= 10;
	}

	public override VisualScoreInfo getVisualScore()
	{
		return new VisualScoreInfo(-0.4f);
	}
}
