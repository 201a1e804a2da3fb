/*
 * Drives one boat of a boat ride through a cycle: it enters the station and queues behind earlier
 * boats, waits while guests board, moves to the ride's leave position, wanders between random
 * NavMesh points inside the ride's navigation radius until its ride time runs out, then steers
 * back to the enter position. eventUpdate runs the handler for the current state each frame, then
 * sets the hull's height and tilt from the water surface and waves. The ride's first station
 * controller keeps the queue of docked boats and calls leaveStation, and onReachedStation hands
 * the boat back to it. Top speed, animation speed and sound are scaled by how many driving seats
 * are occupied.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
[SerializedPosition]
[SerializedRotation]
public class Boat : Vehicle, IUpdateEvent
{
	private static readonly int animationParamDrivingSpeed = Animator.StringToHash("DrivingSpeed");
	private static readonly int animationDriving = Animator.StringToHash("Driving");

	/// <summary>
	/// ENTERING_STATION and WAITING_FOR_PASSENGERS are both handled by stateMoveInStation, while
	/// DRIVING and RETURNING_TO_STATION share stateDrive.
	/// </summary>
	public enum State
	{
		ENTERING_STATION,
		WAITING_FOR_PASSENGERS,
		LEAVING_STATION,
		DRIVING,
		RETURNING_TO_STATION
	}

	public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

	public CaldavoEvent runLoopSound;
	public string drivingSeatName;

	[Tooltip("Used for building the navmesh, i.e. distance to terrain/deco/paths...")]
	public float obstacleCollisionRadius = 0.5f;

	public float width = 0.2f;

	[Velocity("")]
	public float speed = 1.388889f;


	[Velocity("")]
	public float acceleration = 0.2777778f;

	/// <summary>
	/// Lower bound of the factor from getMaxDrivingSpeedPercentage; with every driving seat
	/// occupied the factor reaches 1.
	/// </summary>
	private float minDrivingSpeedPercentageIfNotFull = 0.75f;

	[System.NonSerialized]
	[Serialized]
	public BoatRide boatRide;

	/// <summary>
	/// Starts as DRIVING; onFinishedLoading moves a new boat into ENTERING_STATION, while a loaded
	/// boat keeps its saved state.
	/// </summary>
	[System.NonSerialized]
	[Serialized]
	protected State state = State.DRIVING;

	protected NavMeshAgent agent;

	private float waterHeight;

	private Animator animator;

	private List<Person> drivingPeople = new List<Person>();

	private int drivingSeatCount;

	/// <summary>
	/// Seconds of driving left before the boat tries to return; it goes negative once time is up
	/// and keeps falling while the boat waits for its turn to return.
	/// </summary>
	[Serialized]
	private float remainingTime;
	[System.NonSerialized]
	public int boatNumber;

	/// <summary>
	/// Recomputed on every frame of stateMoveInStation: it is true once the boat is within 0.05 of
	/// its stop position.
	/// </summary>
	private bool stoppedInStation;
	private Vector3 lastStuckCheckPosition;
	/// <summary>
	/// Seconds until the next stuck check, restarted at 8 to 11 seconds depending on boatNumber,
	/// which staggers the checks across boats.
	/// </summary>
	private float stuckCheckCountDown;
	/// <summary>
	/// Blocks pickNewRandomDestination for 1.5 seconds after a successful pick; prepareStartDriving
	/// clears it.
	/// </summary>
	private float nextUpdateDestinationCooldown;
	
	protected override void Awake() {
		base.Awake();
		
		agent = GetComponent<NavMeshAgent>();
		animator = GetComponent<Animator>();
		// One subscription per driving seat keeps drivingPeople matched to whoever sits in those
		// seats.
		foreach(Seat drivingSeat in seats.getSeats(drivingSeatName)) {
			drivingSeatCount++;
			drivingSeat.OnOccupiedChanged += onDrivingSeatOccupiedChanged;
		}
	}

	protected override void Reset() {
		base.Reset();
		NavMeshAgent agent = GetComponent<NavMeshAgent>();
		// The agent stays off until prepareStartDriving enables it on leaving the station, so it
		// does not fight the manual movement in the station.
		agent.enabled = false;
		agent.autoTraverseOffMeshLink = false;
		agent.autoRepath = true;
	}

	/// <summary>
	/// Non-preview boats take the ride's NavMesh agent type and register with the ride before the
	/// base initialization runs.
	/// </summary>
	public override void Initialize() {
		if(isPreview == false)
		{
			agent.agentTypeID = boatRide.navmeshAgentTypeID;

			boatRide.addBoat(this);
		}
		base.Initialize();
	}

	public void onFinishedLoading(){
		if(isPreview == false)
		{
			setMaxDrivingSpeed();


			// The water height is read once here and reused every frame by eventUpdate; a boat
			// found off the water is moved to the enter position and the height is read again
			// there.
			LandPatch patch = GameController.Instance.park.getTerrain(this.transform.position);
			waterHeight = patch.WaterHeight;

			if(patch.hasWater() == false)
			{
				// debug:
				Debug.LogWarning("Boat #" + boatNumber + " of " + boatRide  + " isn't placed on water; teleporting to end of station.", gameObject);

				transform.position = boatRide.enterPosition;

				patch = GameController.Instance.park.getTerrain(this.transform.position);
				waterHeight = patch.WaterHeight;
			}

			// A newly placed boat starts docked in the station; a loaded boat instead restores the
			// driving animation, keeps its seated drivers animated, and re-enables the agent if it
			// was out on the water.
			if(isDeserialized == false) {
				onReachedStation();
			} else {
				if(animator != null) {
					animator.Play(animationDriving, -1, 0.0f);
				}
				foreach(Person person in drivingPeople) {
					if(person != null) {
						person.cullOffscreenAnimation = false;
						person.animator.enabled = true;
						person.animator.Play(Person.animationSit, -1, 0.0f);
					}
				}
				if(state == State.DRIVING || state == State.RETURNING_TO_STATION) {
					prepareStartDriving();
				}
				// A loaded returning boat gets no target here; stateDrive later calls
				// pickNewRandomDestination, which re-targets the enter position.
				if(state == State.DRIVING) {
					pickNewRandomDestination();
				}
			}
		}
	}

	public void eventUpdate() {
		// Preview boats and boats of an unusable ride do not move at all.
		if(isPreview == true || boatRide.isUsable == false) {
			return;
		}

		if(state == State.DRIVING || state == State.RETURNING_TO_STATION) {
			stateDrive();
		} else if(state == State.LEAVING_STATION) {
			stateLeavingStation();
		} else {
			stateMoveInStation();
		}

		Vector3 position = transform.position;
		position.y = waterHeight + Utility.getWaveOffset(position) + 0.0001f;
		transform.position = position;

		// Rotate boat
		Vector3 v0 = transform.TransformPoint(Vector3.forward * offsetFront - Vector3.right * (width/2.0f));
		v0.y = waterHeight + Utility.getWaveOffset(v0);
		Vector3 v1 = transform.TransformPoint(Vector3.forward * offsetFront + Vector3.right * (width/2.0f));
		v1.y = waterHeight + Utility.getWaveOffset(v1);
		Vector3 v2 = transform.TransformPoint(-Vector3.forward * offsetBack - Vector3.right * (width/2.0f));
		v2.y = waterHeight + Utility.getWaveOffset(v2);
		Vector3 normal = Vector3.Cross(v1-v0, v2-v0);

		transform.rotation = Quaternion.LookRotation(v0-v2, normal);
	}

	private float getMaxDrivingSpeedPercentage()
	{
		// Example with two driving seats: one driver gives InverseLerp(1,2,1) = 0 and a factor of
		// 0.75; two drivers give 1 and a factor of 1. An empty boat clamps to 0.75.
		return Mathf.Lerp(minDrivingSpeedPercentageIfNotFull, 1.0f, Mathf.InverseLerp(1.0f, drivingSeatCount, drivingPeople.Count));
	}

	private void prepareStartDriving() {
		{
			agent.enabled = true;

			nextUpdateDestinationCooldown = 0.0f;
		}
	}

	private void setMaxDrivingSpeed()
	{
		float modifier = getMaxDrivingSpeedPercentage();
		// Speed and acceleration are a third of the configured values times the seat factor. With
		// speed 1.388889 and one of two drivers, the result is 1.388889*0.75/3 ≈ 0.347.
		agent.speed = speed * modifier*0.333333333f;
		agent.acceleration = acceleration * modifier*0.333333333f;
	}

	private void stateDrive() {
		// While the agent is off, as in the station, or is not on the NavMesh, none of the timers
		// advance.
		if(agent.enabled == false || agent.isOnNavMesh == false) {
			return;
		}

		remainingTime -= Time.deltaTime;
		stuckCheckCountDown -= Time.deltaTime;
		nextUpdateDestinationCooldown -= Time.deltaTime;

		// A returning boat needs a much tighter arrival distance so that it lines up at
		// enterPosition before docking.
		float reachedThreshold = 1.0f;
		if(state == State.RETURNING_TO_STATION) {
			reachedThreshold = 0.05f;
		}

		// A returning boat within twice the threshold (0.1) of its target is not checked, so its
		// final slow approach is not treated as being stuck.
		if(stuckCheckCountDown < 0.0f && (state != State.RETURNING_TO_STATION || agent.remainingDistance > reachedThreshold*2.0f)) {
			// If boat is stuck
			if(Vector3.Distance(transform.position, lastStuckCheckPosition) < 0.25f) {
				// Pick new random destination

				float maxOffset = 3.0f;
				// Tries up to ten random points within 3 units; the first one that
				// setTargetPosition accepts becomes the destination, ignoring
				// nextUpdateDestinationCooldown.
				for(int i = 0; i < 10; ++i)
				{
					Vector2 circle = Random.insideUnitCircle * maxOffset;
					Vector3 pos = transform.position;
					pos.x += circle.x;
					pos.z += circle.y;

					if(setTargetPosition(pos))
					{
						break;
					}
				}
			}

			// boatNumber%4 gives 8 to 11 seconds; for example, boat 6 is checked every 10 seconds.
			stuckCheckCountDown = 8.0f + boatNumber%4;
			lastStuckCheckPosition = transform.position;
		}

		foreach(Person person in drivingPeople) {
			if(person != null) {
				// At a tiredness setting of 0.5 the Lerp gives 1.0, so one minute of driving adds
				// 60/2100 ≈ 0.029 times PERSON_TIREDNESS_MULTIPLICATOR.
				person.Tiredness += Time.deltaTime * 1.0f/(60.0f*35.0f) * Global.PERSON_TIREDNESS_MULTIPLICATOR * Mathf.Lerp(0.4f, 1.6f, GameController.Instance.park.settings.tirednessMultiplicator);
			}
		}

		if(agent.remainingDistance < reachedThreshold) {
			// Only a returning boat whose destination is the enter position turns in place toward
			// the station's forward; within 1 degree it snaps to that direction and docks.
			if(state == State.RETURNING_TO_STATION && Vector3.Distance(agent.destination, boatRide.enterPosition) < reachedThreshold) {
				updateAnimationSpeeds(1.0f);

				// Rotate to match station forward vector
				transform.forward = Vector3.RotateTowards(transform.forward, boatRide.transform.forward, Time.deltaTime * agent.angularSpeed * Mathf.Deg2Rad, 0.0f);

				if(Vector3.Angle(transform.forward, boatRide.transform.forward) < 1.0f) {
					transform.forward = boatRide.transform.forward;
					onReachedStation();
				}
			} else {
				// pickNewRandomDestination also decides whether to start returning, and for a
				// returning boat it re-issues the enter position.
				pickNewRandomDestination();
			}
		} else {
			// The agent's current speed relative to its maximum, roughly 0 to 1 before seat
			// scaling.
			updateAnimationSpeeds(agent.velocity.magnitude/agent.speed);
		}
	}

	private void stateMoveInStation() {
		updateAnimationSpeeds(0.0f);
		// A boat that is waiting for guests, or whose restraints are moving, stays put; its
		// animation speed is still forced to 0.
		if(state == State.WAITING_FOR_PASSENGERS || restraintsOpeningOrClosing()) {
			return;
		}

		stoppedInStation = false;

		// The first boat's front stops at the station's stopping position; each later boat stops
		// with its front touching the back of the boat ahead.
		Vector3 stoppingPos = boatRide.getBoatStoppingPosition() - boatRide.transform.forward*offsetFront;
		stoppingPos.y = transform.position.y;

		Boat boatBefore = ((BoatRideStationController)boatRide.getStationControllers()[0]).getBoatInStationBefore(this);
		if(boatBefore != null) {
			stoppingPos = boatBefore.transform.position - boatBefore.transform.forward * (boatBefore.offsetBack + offsetFront);
		}

		// The agent is disabled in the station, so the transform is moved directly at agent.speed.
		transform.position = Vector3.MoveTowards(transform.position, stoppingPos, Time.deltaTime * agent.speed);

		if(Vector3.Distance(transform.position, stoppingPos) < 0.05f) {
			stoppedInStation = true;

			// Only the front boat switches to WAITING_FOR_PASSENGERS and notifies the ride and the
			// station controller; queued boats just hold at their stop.
			if(boatBefore == null)
			{
				boatRide.onBoatReturnedToStation(this);

				((BoatRideStationController)boatRide.getStationControllers()[0]).onBoatReachedFrontOfStation(this);
				changeState(State.WAITING_FOR_PASSENGERS);

				if(animator != null) {
					animator.Play(animationDriving, -1, 0.0f);
				}
			}
		}

		// Unloading starts here once the boat is fully in the station and its restraints are open.
		if(isReadyForLettingGuestsInAndOut() == true)
		{
			StationController stationController = boatRide.getStationControllers()[0];
			if(stationController.getExit() != null && restraintsOpened() == true) {
				letGuestsOut(stationController);
			}
			
		}
	}

	private void stateLeavingStation() {
		transform.position = Vector3.MoveTowards(transform.position, boatRide.leavePosition, Time.deltaTime * agent.speed);

		// Keeps agent.nextPosition at the transform's position while the boat is moved by hand.
		agent.nextPosition = transform.position;
		if(Vector3.Distance(transform.position, boatRide.leavePosition) < 0.05f) {
			changeState(State.DRIVING);

			prepareStartDriving();

			// Gives the boat full forward velocity at once instead of accelerating from rest.
			agent.velocity = transform.forward * agent.speed;

			// The ride time varies by ±10% of the duration; with 120 seconds it falls between 108
			// and 132.
			remainingTime = boatRide.getDuration() + UnityEngine.Random.Range(-boatRide.getDuration()*0.1f, boatRide.getDuration()*0.1f);

			pickNewRandomDestination();
		}
	}

	/// <summary>
	/// Called by the station controller when the ride starts; from then on stateLeavingStation
	/// moves the boat. The speed is recomputed here from the drivers now seated.
	/// </summary>
	public virtual void leaveStation(StationController stationController) {
		changeState(State.LEAVING_STATION);

		setMaxDrivingSpeed();

		updateAnimationSpeeds(1.0f);
	}

	private void onDrivingSeatOccupiedChanged(Seat seat) {
		// A newly seated driver starts with a driving speed of 0; the animator change is queued
		// through ExecuteOnMainThread rather than set directly.
		if(seat.occupiedByPerson != null) {
			ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(seat.occupiedByPerson.animator, Person.animationParamDrivingSpeed, 0.0f);
		
			seat.occupiedByPerson.cullOffscreenAnimation = false;
		}

		// The list is rebuilt from all driving seats on every change, so empty seats drop out and
		// the order follows the seats.
		drivingPeople.Clear();
		foreach(Seat drivingSeat in seats.getSeats(drivingSeatName)) {
			if(drivingSeat.occupiedByPerson != null) {
				drivingPeople.Add(drivingSeat.occupiedByPerson);
			}
		}
	}

	private void onReachedStation() {
		changeState(State.ENTERING_STATION);

		stoppedInStation = false;

		// Disabling the agent hands movement over to stateMoveInStation; the station controller
		// then appends the boat to its queue.
		agent.enabled = false;

		((BoatRideStationController)boatRide.getStationControllers()[0]).onBoatEnteredStation(this);
	}

	public bool isWaitingForPassengers() {
		return state == State.WAITING_FOR_PASSENGERS;
	}

	private void pickNewRandomDestination() {
		if(agent.isOnNavMesh == false || nextUpdateDestinationCooldown > 0.0f) {
			return;
		}

		// Once time is up, a boat starts returning only if no other boat is returning and no
		// boat's remainingTime is more than 30 seconds below its own. A boat past -300 ignores the
		// second rule. For example, this boat at -5 and another at -40 means this boat keeps
		// wandering.
		if(remainingTime < 0.0f)
		{
			bool boatTooFarBehind = false;
			int numBoatsReturning = 0;
			// A boat that is already returning skips the count, so it simply re-issues the enter
			// position as its destination.
			if(state != State.RETURNING_TO_STATION) {
				foreach(Boat boat in boatRide.boats) {
					if(boat.state == State.RETURNING_TO_STATION) {
						numBoatsReturning++;
					}
					if(boat.remainingTime+30.0f < remainingTime && remainingTime > -300.0f) {
						boatTooFarBehind = true;
					}
				}
			}
			if(numBoatsReturning < 1 && boatTooFarBehind == false) {
				changeState(State.RETURNING_TO_STATION);
				agent.SetDestination(boatRide.enterPosition);
				return;
			}
		}

		// Tries up to ten random candidates; a successful one blocks further picks for 1.5
		// seconds.
		for(int i = 0; i < 10; ++i)
		{
			Vector3 pos = pickRandomPosition();

			if(setTargetPosition(pos))
			{
				nextUpdateDestinationCooldown = 1.5f;
				break;
			}
		}
	}

	protected virtual Vector3 pickRandomPosition()
	{
		float distanceInFrontOfBoat = Random.Range(2.0f, 5.0f);
		// A point 2 to 5 units ahead is shifted by at most 95% of that distance, which keeps the
		// target in front of the boat. For example, a point 4 units ahead moves by up to 3.8.
		Vector2 circle = Random.insideUnitCircle * (distanceInFrontOfBoat*0.95f);
		Vector3 pos = transform.position + transform.forward * distanceInFrontOfBoat;
		pos.x += circle.x;
		pos.z += circle.y;

		return pos;
	}

	private bool setTargetPosition(Vector3 position)
	{
		if(agent.isOnNavMesh == false) {
			return false;
		}

		// limit position to navigationRadius
		Vector3 difference = position - boatRide.transform.position;
		// A target farther than navigationRadius from the ride is pulled back onto that circle
		// along the same direction; for example, a point 14 units out with a radius of 10 ends up
		// 10 units out.
		if(difference.magnitude > boatRide.navigationRadius) {
			position = boatRide.transform.position + difference.normalized * boatRide.navigationRadius;
		}

		NavMeshHit hit;
		// The target snaps to the nearest NavMesh point within 1 unit; if there is none, returning
		// false lets the caller try another point.
		if(NavMesh.SamplePosition(position, out hit, 1.0f, NavMesh.AllAreas)) {
			agent.SetDestination(hit.position);
			return true;
		}
		return false;
	}

	/// <summary>
	/// The loop sound starts when the boat leaves and stops once it waits; other states leave the
	/// sound as it is.
	/// </summary>
	private void changeState(State state) {
		this.state = state;

		if(state == State.LEAVING_STATION) {
			runLoopSound.playFlat(transform, true);
		} else if(state == State.WAITING_FOR_PASSENGERS) {
			runLoopSound.stop();
		}
	}

	/// <summary>
	/// Opens the exit gate and removes passengers only if the station has an exit; the result is
	/// true in both cases.
	/// </summary>
	public virtual bool letGuestsOut(StationController stationController) {
		if(stationController.getExit() != null) {
			stationController.getExit().attractionGate.openWhileGuestsAreLeaving(stationController);
			removePassengers(stationController);
		}
		return true;
	}

	protected override int getCarIndex() {
		return 0;
	}

	protected override int getTrainIndex() {
		return boatNumber;
	}

	protected override VehicleRide getAttraction() {
		return boatRide;
	}

	public bool isReadyForLettingGuestsIn() {
		return state == State.WAITING_FOR_PASSENGERS;
	}

	public override bool isReadyForLettingGuestsInAndOut() {
		// Allowed while waiting for passengers, or while entering once stopped in the station, and
		// in both cases only if the boat lies fully within the station.
		if((isReadyForLettingGuestsIn() == false && state != State.ENTERING_STATION)
			|| (stoppedInStation == false && state != State.WAITING_FOR_PASSENGERS))
			return false;
		return isFullyInStation();
	}

	private bool isFullyInStation() {
		// Compares along world x or z, whichever axis the station's forward is closer to.
		int axis = 0;
		if(Mathf.Abs(boatRide.transform.forward.z) > 0.5f) {
			axis = 2;
		}

		// Takes the point offsetBack behind the boat's position and checks it against the station
		// span, which runs from the stopping position back by stationLength; the bounds are sorted
		// so that destinationFront is the smaller one.
		float boatFrontPos = (transform.position-transform.forward*offsetBack)[axis];
		float destinationBack = boatRide.getBoatStoppingPosition()[axis];
		float destinationFront = (boatRide.getBoatStoppingPosition()-boatRide.transform.forward*boatRide.stationLength)[axis];

		if(destinationFront > destinationBack) {
			float tmp = destinationFront;
			destinationFront = destinationBack;
			destinationBack = tmp;
		}

		// For a station facing down the chosen axis the point must lie below the larger bound;
		// otherwise it must lie above the smaller one.
		if(boatRide.transform.forward[axis] < 0.0f) {
			return boatFrontPos < destinationBack;
		}
		return boatFrontPos > destinationFront;
	}

	public virtual bool needsToWaitForMoreGuests() {
		return getFillAmountPercentage() < boatRide.getFillAmountWaitPercentage();
	}

	public float getLength() {
		return offsetFront + offsetBack;
	}
	
	protected override void onKill()
	{
		base.onKill();

		// remove this boat from the boatride boats list	
		if(boatRide != null)
		{
			// Taking the boat out of the ride's list keeps the return check and bumper targeting
			// from seeing it.
			boatRide.removeBoat(this);
		}
	}

	private void updateAnimationSpeeds(float drivingSpeed)
	{
		// The speed, scaled by the seat factor, drives the boat animator, the loop sound
		// parameter, and only those drivers whose current behaviour is riding this ride.
		drivingSpeed *= getMaxDrivingSpeedPercentage();

		if(animator != null)
		{
			animator.SetFloat(animationParamDrivingSpeed, drivingSpeed);
		}
		runLoopSound.setParameter(drivingSpeed);

		foreach(Person person in drivingPeople) {
			if(person == null || !(person.currentBehaviour is OnAttractionBehaviour) || (person.currentBehaviour as OnAttractionBehaviour).attraction != boatRide) {
				continue;
			}

			person.animator.SetFloat(Person.animationParamDrivingSpeed, drivingSpeed);
		}
	}

	protected bool isDriving() {
		return state == State.DRIVING;
	}

	protected Vector3 getDestination() {
		return agent.destination;
	}
}
