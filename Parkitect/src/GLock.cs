/*
 * Spins a main axis while arms, each driven by its own Rotator about local x, swing independently.
 * tick moves from STARTING to RUNNING at full speed. During RUNNING, arms start forward at random
 * in the first half of the rounds, and may later start backward or pause at random. In the final
 * round all arms are forced on, and everything stops half a round before the configured count.
 * Each arm's Rotator state changes drive an ArmAudioManager that starts and stops that arm's
 * runloop sound, and guests leave only once the main axis and all arms have stopped.
 */
using System;
using UnityEngine;

public class GLock : FlatRide
{
	public UnityEngine.Transform mainAxis;

	public UnityEngine.Transform[] arms;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	/// <summary>
	/// Six rotators, matched to arms by index; eventStart initializes the first arms.Length of
	/// them.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator[] armRotators = new Rotator[]
	{
		new Rotator(),
		new Rotator(),
		new Rotator(),
		new Rotator(),
		new Rotator(),
		new Rotator()
	};

	public CaldavoEvent chairRunloopSound;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private GLock.State currentState;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(6);

	private int accelerationSpeed = 4;

	private float maxSpeed = 40f;

	private int armAccelerationSpeed = 20;

	private float armMaxSpeed = 60f;

	private GLock.ArmAudioManager[] armAudioManagers;

	protected override void Awake()
	{
		base.Awake();
		addAttractionSetting(roundSettings);
	}

	public override void eventStart()
	{
		base.eventStart();
		this.mainRotator.Initialize(this.mainAxis, this.accelerationSpeed, this.maxSpeed);
		this.armAudioManagers = new GLock.ArmAudioManager[this.arms.Length];
		for (int i = 0; i < this.arms.Length; i++)
		{
			this.armAudioManagers[i] = new GLock.ArmAudioManager(this.chairRunloopSound);
			this.armRotators[i].Initialize(this.arms[i], this.armAccelerationSpeed, this.armMaxSpeed, Vector3.right);
			// Each arm rotator reports its state changes to its own audio manager.
			this.armRotators[i].OnStateChanged += this.armAudioManagers[i].onArmRotatorStateChanged;
		}
	}

	public override void onStartRide()
	{
		base.onStartRide();
		this.currentState = GLock.State.STARTING;
		this.mainRotator.start();
		this.triggerAccelerateSound();
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		this.mainRotator.tick(Time.deltaTime);
		for (int i = 0; i < this.armRotators.Length; i++)
		{
			this.armRotators[i].tick(Time.deltaTime);
		}
		if (this.currentState == State.STARTING)
		{
			if (this.mainRotator.reachedFullSpeed())
			{
				this.currentState = GLock.State.RUNNING;
				// Leaves early, so round checks begin on the next tick.
				return;
			}
		}
		else if (this.currentState == GLock.State.RUNNING)
		{
			// With 6 rounds, every arm is started once the count passes 5, and everything is
			// stopped at 5.5.
			if ((float)this.mainRotator.getRotationsCount() > (float)this.roundSettings.value - 1f)
			{
				for (int j = 0; j < this.arms.Length; j++)
				{
					Rotator rotator = this.armRotators[j];
					rotator.start();
				}
			}
			else
			{
				this.triggerArmRotation();
			}
			if ((float)this.mainRotator.getRotationsCount() >= (float)this.roundSettings.value - 0.5f)
			{
				this.currentState = GLock.State.STOPPING;
				this.mainRotator.stop();
				for (int k = 0; k < this.arms.Length; k++)
				{
					Rotator rotator2 = this.armRotators[k];
					rotator2.stop();
				}
				this.triggerDecelerateSound();
			}
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		bool result = this.currentState == GLock.State.STOPPING && this.mainRotator.isStopped() && this.allArmsStopped();
		return result;
	}

	private void triggerArmRotation()
	{
		for (int i = 0; i < this.arms.Length; i++)
		{
			Rotator rotator = this.armRotators[i];
			// Integer division: 6 rounds gives 3, so from the third completed rotation on arms
			// switch to armDirectionChange.
			if (this.mainRotator.getCompletedRotationsCount() >= this.roundSettings.value / 2)
			{
				this.armDirectionChange(rotator);
			}
			else if (Mathf.Approximately(rotator.getCurrentSpeed(), 0f) && UnityEngine.Random.Range(0, 120) == 0)
			{
				rotator.setDirection(1);
				rotator.start();
			}
		}
	}

	private void armDirectionChange(Rotator armRotator)
	{
		// A stopped arm has a 1 in 120 chance per tick of starting backward; a forward arm at full
		// speed has a 1 in 240 chance of pausing.
		if (Mathf.Approximately(armRotator.getCurrentSpeed(), 0f))
		{
			if (UnityEngine.Random.Range(0, 120) == 0)
			{
				armRotator.setDirection(-1);
				armRotator.start();
			}
		}
		else if (armRotator.getDirection() == 1 && armRotator.getCurrentSpeed() >= armRotator.getMaxSpeed() && UnityEngine.Random.Range(0, 240) == 0)
		{
			armRotator.pause();
		}
	}

	private bool allArmsStopped()
	{
		for (int i = 0; i < this.arms.Length; i++)
		{
			Rotator rotator = this.armRotators[i];
			if (!rotator.isStopped())
			{
				return false;
			}
		}
		return true;
	}

	private enum State
	{
		STARTING,
		RUNNING,
		STOPPING
	}

	private class ArmAudioManager
	{
		private CaldavoEvent runloopSound;

		private MHandle runloopSoundInstance;

		public ArmAudioManager(CaldavoEvent runloopSound)
		{
			this.runloopSound = runloopSound;
		}

		public void onArmRotatorStateChanged(Rotator armRotator)
		{
			Rotator.State state = armRotator.getState();
			if (state == Rotator.State.STARTING)
			{
				// STARTING plays a new loop on the arm's axis, and any other state stops the one
				// playing.
				this.runloopSoundInstance = this.runloopSound.playFlat(armRotator.axis, false);
			}
			else if (this.runloopSoundInstance != null)
			{
				this.runloopSoundInstance.Stop(-1f);
				this.runloopSoundInstance = null;
			}
		}
	}
}
