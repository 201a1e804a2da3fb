/*
 * Runs the bumper car ride. It spawns twelve cars on wake and enables them while the ride runs. It
 * disables them five seconds before the set duration ends, then lets guests out once the full
 * duration has passed. Each car's looping sound follows its speed, and an optional football mode
 * spawns a ball that cars sometimes chase.
 */
using UnityEngine;
using System.Collections.Generic;

public class BumperCars : FlatRide
{
	/// <summary>
	/// Seconds since the ride started. Saved with the game but not with blueprints.
	/// </summary>
	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float runningForSeconds;

	[SerializeField] private BumperCar[] bumperCarGOs;
	[SerializeField] private CaldavoEvent[] runLoopSounds;
	[SerializeField] private BumperCarBall bumperCarBallGO;
	[SerializeField] private Collider floorCollider;

	private BumperCarBall bumperCarBall;

	private List<BumperCar> cars = new List<BumperCar>();

	[Serialized, DontInstantiateNewWhenDeserializing]
	private AttractionSettingDuration durationSettings = new AttractionSettingDuration(60);

	[Serialized, DontInstantiateNewWhenDeserializing]
	private AttractionSettingToggle footballModeSettings =
		new AttractionSettingToggle(false, I18N.GetString("Football Mode"));

	protected override void Awake()
	{
		// Cars cycle through the prefabs by index. Each gets a random spot 0.5 units inside the
		// arena and a random whole-degree heading, and stays disabled until a tick enables it.
		for (int index = 0; index < 12; ++index)
		{
			var bumperCar = Instantiate(bumperCarGOs[index % bumperCarGOs.Length]);
			bumperCar.bumperCars = this;
			bumperCar.transform.parent = transform;
			bumperCar.transform.localPosition = new Vector3(
				Random.Range(-xSize / 2f + 0.5f, xSize / 2f - 0.5f), 0.0f,
				Random.Range(-zSize / 2f + 0.5f, zSize / 2f - 0.5f));
			Vector3 localEulerAngles = bumperCar.transform.localEulerAngles;
			localEulerAngles.y = Random.Range(0, 360);
			bumperCar.transform.localEulerAngles = localEulerAngles;
			bumperCar.enabled = false;
			cars.Add(bumperCar);
		}

		base.Awake();
		durationSettings.OnDurationChanged += onDurationChanged;
		footballModeSettings.OnValueChanged += onFootballModeChanged;
		addAttractionSetting(durationSettings);
		addAttractionSetting(footballModeSettings);
	}

	public override void eventStart()
	{
		base.eventStart();
		// Preview instances hide their cars and don't spawn a ball.
		if(isPreview)
		{
			for (int index = 0; index < cars.Count; ++index)
				cars[index].gameObject.SetActive(false);
		}
		else
			spawnDespawnFootball();

		if (floorCollider != null)
		{
			for (int index = 0; index < cars.Count; ++index)
			{
				// Cars never collide with the floor collider; their height is fixed by
				// BumperCar.LateUpdate instead.
				foreach (Collider collider in cars[index].GetComponents<Collider>())
					Physics.IgnoreCollision(floorCollider, collider);
			}
		}
		else
		{
			Debug.LogError("floorCollider has not been assigned to BumperCars!");
		}
	}

	public override void onStartRide()
	{
		base.onStartRide();
		runningForSeconds = 0f;
		for (int index = 0; index < cars.Count; ++index)
		{
			cars[index].onStartRide();
			// Sounds are picked by index modulo their count, so with fewer sounds than cars,
			// several cars share one event. The parameter starts at zero speed.
			runLoopSounds[index % runLoopSounds.Length].playFlat(cars[index].transform, true);
			runLoopSounds[index % runLoopSounds.Length].setParameter(0.0f);
		}
	}

	public override void tick(StationController stationController)
	{
		// Ride time only advances while the station is active.
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
			return;
		// Cars drive until five seconds before the duration, for example 55 s of a 60 s ride, and
		// then coast. A running car's loop sound is stopped once, at the moment it is switched
		// off.
		bool carsRunning = runningForSeconds < durationSettings.duration - 5;
		for (int index = 0; index < cars.Count; ++index)
		{
			runLoopSounds[index % runLoopSounds.Length].setParameter(cars[index].getVelocityPercentage());
			if (cars[index].enabled && !carsRunning)
				runLoopSounds[index % runLoopSounds.Length].stop(-1f);
			// Unity runs BumperCar.OnEnable or OnDisable only when this value actually changes.
			cars[index].enabled = carsRunning;
		}

		runningForSeconds += Time.deltaTime;
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		// Guests leave only after the full duration, which includes the five seconds with cars
		// stopped.
		bool rideFinished = runningForSeconds >= durationSettings.duration;
		return rideFinished;
	}

	public override float getExcitementRating()
	{
		float rating = base.getExcitementRating();
		if(bumperCarBall != null)
			rating += 0.05f;
		return rating;
	}

	protected override void OnDestroy()
	{
		durationSettings.OnDurationChanged -= onDurationChanged;
		base.OnDestroy();
	}

	private void onDurationChanged(int newDuration)
	{
		// Keeps the base duration in step with the setting.
		duration = newDuration;
	}

	private void onFootballModeChanged()
	{
		spawnDespawnFootball();
	}

	public bool isInFootballMode()
	{
		return footballModeSettings.value;
	}

	public Vector3 getFootballPosition()
	{
		// Returns the ball position in ride-local space, the same space as car targets. It expects
		// the ball to exist.
		return transform.InverseTransformPoint(bumperCarBall.transform.position);
	}

	private void spawnDespawnFootball()
	{
		// Brings the ball in line with the toggle. Calling it again with no change does nothing.
		if(!footballModeSettings.value && bumperCarBall != null)
		{
			DestroyPart(bumperCarBall.gameObject);
			bumperCarBall = null;
		}
		else if(footballModeSettings.value && bumperCarBall == null)
		{
			bumperCarBall = Instantiate(bumperCarBallGO, transform);
			bumperCarBall.bumperCars = this;
			// The ball is placed at the ride centre, raised by its radius so it rests on the
			// floor.
			bumperCarBall.transform.position = transform.position + Vector3.up * bumperCarBall.getRadius();
		}
	}

	public override float gaugeInterest(IAttractionRider attractionRider)
	{
		float interest = base.gaugeInterest(attractionRider);
		// Football mode raises guest interest by 5 percent.
		if(footballModeSettings.value)
			interest *= 1.05f;
		return interest;
	}
}
