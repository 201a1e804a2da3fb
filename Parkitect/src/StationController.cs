/*
 * Runs one ride station through a repeating cycle, advanced one step per call to tick(). The cycle
 * admits queued guests through the entrance gate, waits for them to sit, closes the restraints,
 * waits until every linked station is ready, runs the ride, then opens the restraints and lets
 * guests out through the exit. Subclasses supply the ride-specific checks and actions through the
 * abstract hooks, which tick() calls in that order. The queue list is shared with the add/remove
 * methods under a lock on the list itself. Linked stations are kept as a two-way graph, and a ride
 * only starts once its whole connected group has reached synchronisation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public abstract class StationController : SerializedRawObject {
    /// <summary>
    /// Set by initialize(). While it is null, tick() only closes the entrance gate and returns.
    /// </summary>
    [SerializedReference] private Attraction attraction;
    [SerializedReference] private Entrance entrance;
    [SerializedReference] private Exit exit;

    
    /// <summary>
    /// Optional display. When null, the WAITING_FOR_STATE_DISPLAY step starts the ride straight
    /// away.
    /// </summary>
    protected StationStateDisplay stationStateDisplay;

    /// <summary>
    /// Seconds spent in WAITING_FOR_ENTERING_GUESTS while the ride is ready. It is compared with
    /// the attraction's minimum and maximum wait times and cleared by reset().
    /// </summary>
    [NonSerialized][Serialized][DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float waitTimer;

    /// <summary>
    /// Current step of the cycle, not stored in blueprints.
    /// </summary>
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    protected State state;

    /// <summary>
    /// Raised only when the queue really changes: an actual add, or a remove that found the person.
    /// </summary>
    public MainThreadEvent OnQueueingGuestsChanged = new MainThreadEvent();
    /// <summary>
    /// Ordered queue where index 0 is the next person to be admitted. Every access that changes it
    /// locks on the list itself.
    /// </summary>
    [NonSerialized][SerializedReference][DontSerializeIn(SerializationContext.Context.Blueprint)]
    public List<Person> queueingPeople = new List<Person>();

    /// <summary>
    /// Incremented on every removal from queueingPeople, whether tick() drops a bad head entry or
    /// removeQueueingGuest removes someone.
    /// </summary>
    public uint queueRemovalModificationID { get; private set; }
    /// <summary>
    /// Kept symmetric: if A lists B, then B lists A (see addSynchronizedStation).
    /// </summary>
    [SerializedReference] protected List<StationController> synchronizedStations = new List<StationController>();

    /// <summary>
    /// Exponential moving average fed by addWaitingTime.
    /// </summary>
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float averageWaitingTime;
    /// <summary>
    /// Zero-based. getName() shows it plus one.
    /// </summary>
    public int stationIndex;

    /// <summary>
    /// A station restored from a save while ACTIVE calls restraintsClosed() once here. Its return
    /// value is ignored.
    /// </summary>
    public virtual void initialize(Attraction attraction) {
        this.attraction = attraction;
        if (isDeserialized && state == State.ACTIVE) {
            restraintsClosed();
        }
    }

    /// <summary>
    /// Advances the cycle by at most one state per call; each branch polls a condition and moves on
    /// only when it holds. Only the first branch depends on the attraction being open, so a cycle
    /// already under way runs to its end even after the ride closes.
    /// </summary>
    public virtual void tick() {
        // A closed attraction only blocks the admitting step, which then waits with its gate shut.
        // Later states carry on.
        if (attraction == null || (state == State.WAITING_FOR_ENTERING_GUESTS && attraction.state == Attraction.State.CLOSED)) {
            if (getEntrance() != null && getEntrance().attractionGate.opened) {
                getEntrance().attractionGate.close();
            }
            return;
        }

        // Admission happens only when the subclass reports the vehicle ready and the attraction
        // can currently operate.
        if (state == State.WAITING_FOR_ENTERING_GUESTS && rideIsReadyForNewGuests() && !attraction.canCurrentlyNotOperate()) {
            // With no entrance there is no one to admit, so the station jumps straight to
            // CLOSING_RESTRAINTS. This skips the sitting check and its stuck-open breakdown
            // trigger.
            if (getEntrance() == null) {
                changeState(State.CLOSING_RESTRAINTS);
                return;
            }
            
            // Evaluated once per tick. The same value drives the gate, admission and the departure
            // check below.
            bool canLetGuestsIn = canLetMoreGuestsIn();
            if (canLetGuestsIn) {
                if (!getEntrance().attractionGate.opened) {
                    getEntrance().attractionGate.open();
                }
            }
            else {
                // Closing may be deferred while a guest still stands in the doorway (see
                // closeEntranceGate).
                closeEntranceGate();
            }

            // Locked because addQueueingGuest and removeQueueingGuest change this list under the
            // same lock.
            lock (queueingPeople) {
                // At most one person is handled per tick, always the head of the queue.
                if (canLetGuestsIn && queueingPeople.Count > 0) {
                    Person nextPerson = queueingPeople[0];
                    if (nextPerson == null) { //need to check as people might get removed/killed otherwise
                        Debug.LogWarning("Got a null entry in the queueing people list! " + attraction);
                        // A bad head entry is dropped and the tick returns early, so the timers
                        // and the departure check wait for the next tick.
                        queueingPeople.RemoveAt(0);
                        queueRemovalModificationID++;
                        return;
                    }

                    QueueingBehaviour nextQueueingBehaviour = nextPerson.currentBehaviour as QueueingBehaviour;
                    if (nextQueueingBehaviour == null || nextQueueingBehaviour.StationController != this) {
                        Debug.LogWarning("Next person in queue list isn't queueing at this station! Skip. " + attraction);
                        queueingPeople.RemoveAt(0);
                        queueRemovalModificationID++;
                        return;
                    }

                    // Nothing happens until the head person is standing on the entrance block.
                    // Until then the station just keeps timing.
                    if (nextPerson.currentBlock == getEntrance()) {
                        float priceSatisfaction = nextPerson.calculatePriceStatisfaction(attraction.entranceFee,
                            attraction.calculateValueFor(nextPerson));
                        // Price satisfaction is checked before money, so a guest who finds the fee
                        // too high leaves with that thought even if they could afford it.
                        if (priceSatisfaction < 0.1f) {
                            nextPerson.addNotPayingThatMuchThought(attraction);
                            nextPerson.instantlyChangeBehaviour<RoamingBehaviour>();
                        } else if (nextPerson.Money >= attraction.entranceFee) {
                            nextPerson.makePurchase(MonthlyTransactions.Transaction.RIDE_ADMISSION, attraction.entranceFee);
                            attraction.transactionHistories.addTransaction(attraction.entranceFee);
                            Guest guest = nextPerson as Guest;
                            letGuestIn(guest);
                            // Restarts the 3.5 s grace period that shouldStartRideEarly waits for
                            // after each admission.
                            timeSinceLastGuestEntered = 0;
                        }
                        else {
                            nextPerson.addCantAffordThought(attraction);
                            nextPerson.instantlyChangeBehaviour<RoamingBehaviour>();
                        }
                    }
                }
            }
            
            waitTimer += Time.deltaTime;
            timeSinceLastGuestEntered += Time.deltaTime;
            
            // The minimum wait holds the station even when it is full. Example: minimumWaitTime 10
            // and full after 4 s, so the station stays until waitTimer reaches 10.
            if (attraction.canHaveMinimumWaitTime && waitTimer < attraction.minimumWaitTime) {
                //do nothing
            } else {
                // Departure happens when no more guests fit, the attraction is not OPENED (for
                // example TESTING or closing), or shouldStartRideEarly agrees.
                if (!canLetGuestsIn || attraction.state != Attraction.State.OPENED || shouldStartRideEarly()) {
                    changeState(State.WAITING_FOR_GUESTS_SITTING);
                }
            }
        }

        else if (state == State.WAITING_FOR_GUESTS_SITTING) {
            // Retried every tick in this state until the doorway is clear.
            closeEntranceGate();

            bool allGuestsSitting = attraction.allGuestsSitting(this);
            if (allGuestsSitting) {
                // Triggered on the way into CLOSING_RESTRAINTS. That state then stalls for as long
                // as the attraction reports this break reason.
                attraction.triggerIsBroken(Attraction.BreakReason.RESTRAINTS_STUCK_OPEN);
            
                changeState(State.CLOSING_RESTRAINTS);
            }
        }

        else if (state == State.CLOSING_RESTRAINTS) {
            if (attraction.isBroken(Attraction.BreakReason.RESTRAINTS_STUCK_OPEN)) {
                return;
            }

            // Polled every tick until the subclass reports the restraints closed.
            if (restraintsClosed()) {
                changeState(State.WAITING_FOR_READY_TO_START);
            }
        }

        else if (state == State.WAITING_FOR_READY_TO_START) {
            if (isReadyToStart()) {
                changeState(State.WAITING_FOR_SYNCHRONISATION);
            }
        }
        
        else if (state == State.WAITING_FOR_SYNCHRONISATION) {
            if (isWholeChainSynchronised()) {
                changeState(State.SYNCHRONISATION_COMPLETE);
            }
        }
        
        else if (state == State.SYNCHRONISATION_COMPLETE) { //yeah ok it's a bit redundant
            // isReadyToContinueWithSynchronisation also accepts this state, so during this tick
            // the linked stations still count this one as ready.
            changeState(State.WAITING_FOR_STATE_DISPLAY);
        }
        
        else if (state == State.WAITING_FOR_STATE_DISPLAY) {
            // isReady() is polled every tick until true. onStartRide runs exactly once, on the way
            // into ACTIVE.
            if (stationStateDisplay == null || stationStateDisplay.isReady()) {
                onStartRide();
                changeState(State.ACTIVE);
            }
        }

        else if (state == State.ACTIVE) {
            // onStopRide runs before the stuck-closed breakdown is triggered, so the ride stops
            // even if the restraints then stay closed.
            if (shouldLetGuestsOut()) {
                onStopRide();
                
                attraction.triggerIsBroken(Attraction.BreakReason.RESTRAINTS_STUCK_CLOSED);
                changeState(State.OPENING_RESTRAINTS);
            }
        }

        else if (state == State.OPENING_RESTRAINTS) {
            // Stalls here for as long as the stuck-closed breakdown lasts.
            if (attraction.isBroken(Attraction.BreakReason.RESTRAINTS_STUCK_CLOSED)) {
                return;
            }

            // Stays true when there is no exit, so such stations move on as soon as the restraints
            // are open.
            bool letGuestsOutReturnValue = true;
            if (restraintsOpened()) {
                if (getExit() != null) {
                    //note: we also need to remove those guests that are still on the ride physically but considered outside (i.e. in the middle of leaving)
                    IList<Guest> listCopy = attraction.getGuestsOnRide();
                    // Walks backwards so indices stay valid if removeGuestOnRide shrinks the list
                    // being iterated.
                    for (int i = listCopy.Count - 1; i >= 0; i--) {
                        Guest guest = listCopy[i];
                        // Guests that are no longer walking to a seat, riding or walking to the
                        // exit are taken off the ride's guest list.
                        if (!(guest.currentBehaviour is WalkToSeatBehaviour)
                            && !(guest.currentBehaviour is OnAttractionBehaviour)
                            && !(guest.currentBehaviour is WalkToAttractionExitBehaviour)
                           ) {
                            attraction.removeGuestOnRide(guest);
                        }
                    }

                    // A false result keeps the station in OPENING_RESTRAINTS, and the whole step
                    // is repeated on the next tick.
                    letGuestsOutReturnValue = letGuestsOut();

                    // The exit gate is opened only while the attraction is OPENED and someone is
                    // still to leave.
                    if (attraction.state == Attraction.State.OPENED && !guestsAreOut()) {
                        getExit().attractionGate.openWhileGuestsAreLeaving(this);
                    }
                }

                if (letGuestsOutReturnValue) {
                    changeState(State.WAITING_FOR_LEAVING_GUESTS);
                }
            }
        }

        else if (state == State.WAITING_FOR_LEAVING_GUESTS) {
            // Clearing the timers here gives each admission round fresh minimum/maximum wait
            // timing.
            if (shouldLetGuestsIn()) {
                reset();
                changeState(State.WAITING_FOR_ENTERING_GUESTS);
            }
            else if (attraction.state == Attraction.State.OPENED && getExit() != null && !getExit().attractionGate.opened && !guestsAreOut()) {
                getExit().attractionGate.openWhileGuestsAreLeaving(this);
            }
        }
    }
    
    /// <summary>
    /// Closes the entrance gate unless a visible guest walking to a seat is on the entrance block.
    /// That guest must be within 0.2 units of the point half a unit along the path direction from
    /// the entrance centre.
    /// </summary>
    private void closeEntranceGate() {
        if (getEntrance() == null || !getEntrance().attractionGate.opened) {
            return;
        }
        bool isAnyGuestInEntranceArea = false;
        
        foreach (Guest guest in attraction.getGuestsOnRide()) {
            if (guest.currentBehaviour is WalkToSeatBehaviour && guest.isVisible && guest.currentBlock == entrance && Vector3.Distance(guest.cachedTransform.position, getEntrance().centerPosition + getEntrance().getPathDirection() * .5f) < .2f) {
                isAnyGuestInEntranceArea = true;
                break;
            }
        }

        if (!isAnyGuestInEntranceArea) {
            getEntrance().attractionGate.close();
        }
    }
    

    /// <summary>
    /// Clears both admission timers. tick() calls it when a new round of admission starts.
    /// </summary>
    public void reset() {
        waitTimer = 0;
        timeSinceLastGuestEntered = 0;
    }

    private float timeSinceLastGuestEntered = 0;
    /// <summary>
    /// Seconds after the last admission during which an early start is refused.
    /// </summary>
    private const float requiredWaitingTimeForNewGuests = 3.5f;
    /// <summary>
    /// Example: maximumWaitTime 30, waitTimer 31 and the last guest entered 2 s ago gives false.
    /// Once 3.5 s have passed since that guest, it gives true. Apart from the grace period, TESTING
    /// or a subclass saying no more guests are needed also starts the ride.
    /// </summary>
    private bool shouldStartRideEarly() {
        if (timeSinceLastGuestEntered < requiredWaitingTimeForNewGuests) { //we don't want to just keep sending off guests right after each other without them having time to join
            return false;
        }
        
        if (attraction.canHaveMaximumWaitTime && waitTimer >= attraction.maximumWaitTime) {
            return true;
        }
        
        if (attraction.state == Attraction.State.TESTING || !needsToWaitForMoreGuests()) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Hook for subclasses. The base version lets the ride proceed to synchronisation at once.
    /// </summary>
    protected virtual bool isReadyToStart() {
			return true;
    }

    /// <summary>
    /// Starts a fresh visited list on every call, so the result reflects the stations' states at
    /// this moment.
    /// </summary>
    protected bool isWholeChainSynchronised() {
        //recursively searches through a network of StationControllers and checks if they are ready to start
        List<StationController> stationControllers = new List<StationController>();
        return areDependenciesSynchronised(stationControllers);
    }

    /// <summary>
    /// Depth-first walk over linked stations. The visited list is shared by all branches, so each
    /// station is checked once and cycles end. The loop stops at the first station that is not
    /// ready. Example: A–B–C with A and C waiting while B is still ACTIVE gives false for all
    /// three.
    /// </summary>
    protected bool areDependenciesSynchronised(List<StationController> stationControllers) {
        stationControllers.Add(this);
        
        bool isSynchronised = isReadyToContinueWithSynchronisation();

        for (int i = 0; i < synchronizedStations.Count && isSynchronised; i++) {
            if (stationControllers.Contains(synchronizedStations[i])) continue;

            isSynchronised = isSynchronised && synchronizedStations[i].areDependenciesSynchronised(stationControllers);
        }

        return isSynchronised;
    }
    
    /// <summary>
    /// Ready means waiting for, or just past, synchronisation. Stations in any other state hold the
    /// group back.
    /// </summary>
    protected virtual bool isReadyToContinueWithSynchronisation() {
        return state == State.WAITING_FOR_SYNCHRONISATION || state == State.SYNCHRONISATION_COMPLETE;
    }

    

    /// <summary>
    /// Ride-specific hooks. tick() calls them in the order of the cycle, each from its own state.
    /// </summary>
    protected abstract bool canLetMoreGuestsIn();
    protected abstract void onStartRide();
    protected abstract void onStopRide();
    protected abstract bool shouldLetGuestsOut();
    protected abstract void letGuestIn(Guest guest);
    protected abstract bool letGuestsOut();
    protected abstract bool rideIsReadyForNewGuests();
    protected abstract bool restraintsOpened();
    protected abstract bool restraintsClosed();
    protected abstract bool needsToWaitForMoreGuests();
    public abstract bool guestsAreOut();
    protected abstract bool shouldLetGuestsIn();

    /// <summary>
    /// Sets the state with no checks. Callers outside tick() can move the cycle to any step.
    /// </summary>
    public void changeState(State state) {
        this.state = state;
    }

    public State getState() {
        return state;
    }

    /// <summary>
    /// Duplicates are ignored, so one person appears at most once and the event fires only on a
    /// real add.
    /// </summary>
    public void addQueueingGuest(Person person) {
        lock (queueingPeople) {
            if (!queueingPeople.Contains(person)) {
                queueingPeople.Add(person);
                OnQueueingGuestsChanged.raise();
            }
        }
    }

    public void removeQueueingGuest(Person person) {
        lock (queueingPeople) {
            if (queueingPeople.Remove(person)) {
                queueRemovalModificationID++; //in case currently tick() is dealing with this loop
                OnQueueingGuestsChanged.raise();
            }
        }
    }

    /// <summary>
    /// Reads the count without taking the lock.
    /// </summary>
    public int guetQueueingGuestsCount() {
        return queueingPeople.Count;
    }

    /// <summary>
    /// Returns 0 for the next person in line and -1 for someone not queued here.
    /// </summary>
    public int getPositionInQueue(Person person) {
        lock (queueingPeople) {
            return queueingPeople.IndexOf(person);
        }
    }

	/// <summary>
	/// The reverse call returns at once because this station is by then in the peer's list, which
	/// ends the recursion. The change event is raised once from each side's attraction.
	/// </summary>
	public void addSynchronizedStation(StationController stationController) {
        if (stationController == this || stationController == null || synchronizedStations.Contains(stationController)) return;
        
        synchronizedStations.Add(stationController);
        stationController.addSynchronizedStation(this);
        attraction.triggerOnSynchronizedStationsChanged();
    }

    /// <summary>
    /// Symmetric like add: A removes B, B removes A, and the third call finds nothing and stops.
    /// </summary>
    public void removeSynchronizedStation(StationController stationController) {
        if (stationController == null) return;
        if (synchronizedStations.Remove(stationController)) {
            stationController.removeSynchronizedStation(this);
            attraction.triggerOnSynchronizedStationsChanged();
        }
    }

	/// <summary>
	/// Each peer's remove call removes the peer from this list through the reverse call. Walking
	/// backwards keeps indices valid as the list shrinks.
	/// </summary>
	public void removeAllSynchronizedStations() {
        for (int i = synchronizedStations.Count - 1; i >= 0; i--) {
            synchronizedStations[i].removeSynchronizedStation(this);
        }
    }

	/// <summary>
	/// Returns a read-only view, so callers must use add/removeSynchronizedStation to keep the
	/// links two-way.
	/// </summary>
	public ReadOnlyCollection<StationController> getSynchronizedStations() {
        return synchronizedStations.AsReadOnly();
    }

	public int getSynchronizedStationsCount() {
        return synchronizedStations.Count;
    }

	public void onAttractionClosed() {}

	public Attraction getAttraction() {
        return attraction;
    }
    
    public bool hasEntranceOrExit() {
        return entrance != null || exit != null;
    }

	public Entrance getEntrance() {
        return entrance;
    }

	public Exit getExit() {
        return exit;
    }
    
    public void setEntrance(Entrance entrance) {
        this.entrance = entrance;
    }
    
    public void setExit(Exit exit) {
        this.exit = exit;
    }

    public override bool canBeReferenced() {
        return true;
    }

    /// <summary>
    /// Each sample weighs 10%. Example: average 100 and a new time of 200 gives 110.
    /// </summary>
    public void addWaitingTime(int waitingTime) {
        averageWaitingTime = averageWaitingTime * .9f + waitingTime * .1f;
    }

    public int getAverageWaitingTime() {
        return Mathf.RoundToInt(averageWaitingTime);
    }

    /// <summary>
    /// Shows a one-based station number.
    /// </summary>
    public string getName() {
        return I18N.GetString("Station #{0}", stationIndex + 1);
    }

    public virtual Vector3 getPosition() {
        return attraction.transform.position;
    }

    public virtual void cleanup() { }

    /// <summary>
    /// Listed in the order tick() visits the states. After WAITING_FOR_LEAVING_GUESTS the cycle
    /// returns to 0.
    /// </summary>
    public enum State {
        WAITING_FOR_ENTERING_GUESTS = 0,
        WAITING_FOR_GUESTS_SITTING = 1,
        CLOSING_RESTRAINTS = 2,
        WAITING_FOR_READY_TO_START = 3,
        WAITING_FOR_SYNCHRONISATION = 4,
        SYNCHRONISATION_COMPLETE = 5,
        WAITING_FOR_STATE_DISPLAY = 6,
        ACTIVE = 7,
        OPENING_RESTRAINTS = 8,
        WAITING_FOR_LEAVING_GUESTS = 9
    }

    public virtual string getDebugInfo() {
        string s = "State: " + state;
        s += "\nPosition: " + getPosition();
        return s;
    }
}
