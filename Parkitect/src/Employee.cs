using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// Base of the park's staff. Employees get jobs from the JobAgency (canWorkOnJob), can be assigned to a zone they
/// then don't leave, gain experience from completed tasks and training (which makes them work faster), take breaks in
/// staff rooms when tired and are hired in a costume. While wandering they prefer the blocks their colleagues of the
/// same job visited longest ago.
/// </summary>
public abstract class Employee : Person
{
    /// <summary>
    /// Subclasses can change this through getMaxExperienceLevel().
    /// </summary>
    private const int defaultMaxExperienceLevel = 4;

    /// <summary>
    /// Money per training unit; a unit takes 300 seconds (TrainingBehaviour).
    /// </summary>
    private const float trainingCostsPerUnit = 75f;

    /// <summary>
    /// The costume colors are the clothing slots of the custom colors, after hair (slot 0) and skin (slot 1).
    /// </summary>
    private const int costumeColorsFirstSlot = 2;

    /// <summary>
    /// Monthly wage.
    /// </summary>
    public int wage;

    public EmployeeCostume[] costumes = new EmployeeCostume[0];

    public MainThreadEvent OnCompletedTasksStatChanged = new MainThreadEvent();

    public MainThreadEvent OnAssignedToZoneChanged = new MainThreadEvent();

    public MainThreadEvent OnIsTrainingChanged = new MainThreadEvent();

    [Serialized, DontSerializeIn(SerializationContext.Context.Scenario)]
    protected float trainingUnitsReceived;

    [Serialized, DontSerializeIfValue(false)]
    public bool isTraining { get; private set; }

    public int experienceLevel { get; private set; }

    public EmployeeCostume costume { get; private set; }

    public Zone assignedToZone { get; private set; }

    public override void Initialize()
    {
        // Falls back to the first costume when none was applied or loaded.
        if (costume == null && costumes.Length > 0)
        {
            costume = costumes[0];
        }

        base.Initialize();

        updateExperienceLevel();

        // Loaded employees keep the colors they were saved with.
        if (!isDeserialized)
        {
            updateCustomColors();
        }
    }

    protected override void onKill()
    {
        if (assignedToZone != null)
        {
            // Unsubscribed so the zone no longer calls back into a killed employee.
            assignedToZone.OnRemove -= onAssignedToZoneRemoved;
        }

        base.onKill();
    }

    public override bool isEmployee()
    {
        return true;
    }

    public override bool canDespawn()
    {
        return false;
    }

    public override bool canLeavePark()
    {
        return false;
    }

    protected override BodyPartsContainer getBodyPartsContainer()
    {
        if (costume == null && costumes.Length > 0)
        {
            costume = costumes[0];
        }

        if (costume != null && costume.bodyPartsContainer != null)
        {
            return costume.bodyPartsContainer;
        }

        if (gender == Gender.FEMALE)
        {
            return ScriptableSingleton<AssetManager>.Instance.femaleGuestBodyparts;
        }

        return ScriptableSingleton<AssetManager>.Instance.maleGuestBodyparts;
    }

    #region job

    public abstract string getJobName();

    public abstract string getCompletedTasksString();

    public override string getJobAndName()
    {
        // Built on the first call and cached.
        if (__jobAndName == null)
        {
            __jobAndName = getJobName() + " " + getName();
        }

        return __jobAndName;
    }

    /// <summary>
    /// Whether the JobAgency may give this employee a job now: not training, not too tired and just wandering around.
    /// </summary>
    public bool canWorkOnJob()
    {
        return !isTraining && !isTooTiredToWork() && currentBehaviour != null && currentBehaviour.isIdleBehaviour();
    }

    public bool isTooTiredToWork()
    {
        // Strictly above the threshold.
        return Tiredness > tirednessThresholdIsTired;
    }

    /// <summary>
    /// The panel of the employee window for choosing the employee's tasks, or null if the job has none.
    /// </summary>
    public virtual RectTransform getTasksUIPanel()
    {
        return null;
    }

    /// <summary>
    /// The panel of the employee window with settings of this kind of employee, or null if there are none.
    /// </summary>
    public virtual RectTransform getSettingsUIPanel()
    {
        return null;
    }

    public override void onOpenInfoWindow()
    {
        EmployeeInfoWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<EmployeeInfoWindow>(UIAssetManager.Instance.employeeInfoWindowGO, this);
        window.setObject(this);
    }

    /// <summary>
    /// Decides, whenever the wandering employee reached a block, whether to go training, take a break or return to
    /// the assigned zone.
    /// </summary>
    public override void triggerLongTermPlan()
    {
        base.triggerLongTermPlan();

        if (currentBlock == null)
        {
            return;
        }

        // Training comes first, then a break, then returning to the zone. A failed search for a
        // room sets a cooldown, so it isn't repeated at every block.
        if (isTraining && experienceLevel < getMaxExperienceLevel() && !hasCooldownOn(COOLDOWN_GO_TO_TRAININGROOM))
        {
            TrainingRoom trainingRoom = getReachableUnoccupiedTrainingRoom();
            if (trainingRoom != null)
            {
                WalkToTrainingRoomBehaviour walkToTrainingRoomBehaviour = getBehaviour<WalkToTrainingRoomBehaviour>();
                walkToTrainingRoomBehaviour.trainingRoom = trainingRoom;
                changeBehaviour(walkToTrainingRoomBehaviour);
                return;
            }

            setCooldownOn(COOLDOWN_GO_TO_TRAININGROOM, 180);
        }

        if (isTooTiredToWork() && !hasCooldownOn(COOLDOWN_GO_TO_STAFFROOM))
        {
            StaffRoom staffRoom = getClosestReachable<StaffRoom>(false);
            if (staffRoom != null)
            {
                WalkToStaffRoomBehaviour walkToStaffRoomBehaviour = getBehaviour<WalkToStaffRoomBehaviour>();
                walkToStaffRoomBehaviour.staffRoom = staffRoom;
                changeBehaviour(walkToStaffRoomBehaviour);
                return;
            }

            setCooldownOn(COOLDOWN_GO_TO_STAFFROOM, 120);
        }

        // No cooldown is set here, so the walk is retried at every block while the employee is
        // outside the zone.
        if (assignedToZone != null && !assignedToZone.contains(currentBlock.centerPosition) && !hasCooldownOn(COOLDOWN_GO_TO_ZONE))
        {
            WalkToZoneBehaviour walkToZoneBehaviour = getBehaviour<WalkToZoneBehaviour>();
            walkToZoneBehaviour.targetZone = assignedToZone;
            changeBehaviour(walkToZoneBehaviour);
        }
    }

    private T getClosestReachable<T>(bool mustBeUnoccupied) where T : UtilityBuilding
    {
        T closest = null;
        float closestDistance = float.MaxValue;

        foreach (UtilityBuilding utilityBuilding in gameController.park.getUtilityBuildings())
        {
            T building = utilityBuilding as T;
            // Buildings without an entrance are skipped. mustBeUnoccupied only applies to training
            // rooms.
            if (building == null || building.entrance == null)
            {
                continue;
            }

            TrainingRoom trainingRoom = building as TrainingRoom;
            if (mustBeUnoccupied && trainingRoom != null && trainingRoom.isOccupied())
            {
                continue;
            }

            float distance = Vector3.Distance(currentPosition, building.entrance.centerPosition);
            // The distance test comes first, so canReach only runs for buildings closer than the
            // best so far. The result is null if none is reachable.
            if (distance >= closestDistance || !ConnectivityMapper.Instance.canReach(this, cachedTransform.position, building.entrance.centerPosition))
            {
                continue;
            }

            closest = building;
            closestDistance = distance;
        }

        return closest;
    }

    #endregion

    #region experience and training

    /// <summary>
    /// The experience level reached so far with completed tasks and training; the fractional part is the progress
    /// towards the next level.
    /// </summary>
    public abstract float calculateExperienceLevel();

    public abstract float calculateTrainingUnitsRequiredForNextLevel();

    public virtual int getMaxExperienceLevel()
    {
        return defaultMaxExperienceLevel;
    }

    /// <summary>
    /// The experience level from 0 (beginner) to 1 (highest level).
    /// </summary>
    public float getNormalizedExperienceLevel()
    {
        int maxExperienceLevel = getMaxExperienceLevel();
        // Guards against division by zero when a subclass's maximum is 0 or less.
        if (maxExperienceLevel <= 0)
        {
            return 0f;
        }

        return Mathf.Clamp01((float)experienceLevel / maxExperienceLevel);
    }

    /// <summary>
    /// Subclasses call this after one of their completed tasks counts changed.
    /// </summary>
    protected void raiseOnCompletedTasksStatChanged()
    {
        updateExperienceLevel();
        OnCompletedTasksStatChanged.raise();
    }

    /// <summary>
    /// Adds training units (paid by the park) while the employee trains in a training room.
    /// </summary>
    public void receiveTraining(float trainingUnits)
    {
        trainingUnitsReceived += trainingUnits;
        // For example, 0.5 units cost 37.5.
        gameController.park.parkInfo.moneyTransaction(-trainingUnits * trainingCostsPerUnit, MonthlyTransactions.Transaction.STAFF_TRAINING);
        // Training may raise the experience level.
        raiseOnCompletedTasksStatChanged();
    }

    public void setIsTraining(bool isTraining)
    {
        // Unchanged values raise no events.
        if (this.isTraining == isTraining)
        {
            return;
        }

        this.isTraining = isTraining;
        OnIsTrainingChanged.raise();
        EventManager.Instance.RaiseOnEmployeeTrainingStateChanged(this);
    }

    public TrainingRoom getReachableUnoccupiedTrainingRoom()
    {
        return getClosestReachable<TrainingRoom>(true);
    }

    private void updateExperienceLevel()
    {
        // The level is floored and clamped: 2.7 gives level 2, anything below 0 gives 0, and it
        // never exceeds the maximum.
        experienceLevel = Mathf.Clamp(Mathf.FloorToInt(calculateExperienceLevel()), 0, Mathf.Max(0, getMaxExperienceLevel()));
    }

    #endregion

    #region zone

    public void setAssignedToZone(Zone zone)
    {
        // Returns early on the same zone, so OnRemove is never subscribed twice.
        if (assignedToZone == zone)
        {
            return;
        }

        if (assignedToZone != null)
        {
            assignedToZone.OnRemove -= onAssignedToZoneRemoved;
        }

        assignedToZone = zone;

        if (assignedToZone != null)
        {
            assignedToZone.OnRemove += onAssignedToZoneRemoved;
        }

        OnAssignedToZoneChanged.raise();
        EventManager.Instance.RaiseOnEmployeeAssignedToZone(this, zone);
    }

    private void onAssignedToZoneRemoved()
    {
        // A removed zone unassigns all of its employees.
        setAssignedToZone(null);
    }

    /// <summary>
    /// Employees assigned to a zone don't wander out of it.
    /// </summary>
    public override bool canWanderOnto(Block fromBlock, Block toBlock)
    {
        // Only stepping from inside the zone to outside is blocked. Employees outside the zone may
        // walk anywhere, including into it.
        if (assignedToZone != null && fromBlock != null && toBlock != null &&
            assignedToZone.contains(fromBlock.centerPosition) && !assignedToZone.contains(toBlock.centerPosition))
        {
            return false;
        }

        return base.canWanderOnto(fromBlock, toBlock);
    }

    #endregion

    #region wandering

    /// <summary>
    /// When the employees of this job last visited which block, shared by all of them (null: not kept).
    /// </summary>
    protected virtual Dictionary<Block, float> getLastVisitedBlockTimes()
    {
        return null;
    }

    protected override void onReachedNewBlock()
    {
        base.onReachedNewBlock();

        Dictionary<Block, float> lastVisitedBlockTimes = getLastVisitedBlockTimes();
        if (lastVisitedBlockTimes != null && currentBlock != null)
        {
            // The dictionary is shared by all employees of the job, so every access is locked.
            lock (lastVisitedBlockTimes)
            {
                lastVisitedBlockTimes[currentBlock] = ParkInfo.ParkTime;
            }
        }
    }

    /// <summary>
    /// Prefers the block that was visited longest ago by an employee of the same job (unvisited ones first).
    /// </summary>
    public override Block pickWanderBlock(Block[] blocks, int blockCount, Block[] prohibitedBlocks, int prohibitedBlockCount)
    {
        Dictionary<Block, float> lastVisitedBlockTimes = getLastVisitedBlockTimes();
        // With fewer than 2 blocks there is nothing to choose between.
        if (lastVisitedBlockTimes == null || blockCount < 2)
        {
            return base.pickWanderBlock(blocks, blockCount, prohibitedBlocks, prohibitedBlockCount);
        }

        Block pickedBlock = null;
        float pickedBlockTime = float.MaxValue;
        int candidatesCount = 0;

        lock (lastVisitedBlockTimes)
        {
            for (int i = 0; i < blockCount; i++)
            {
                float visitedTime;
                if (!lastVisitedBlockTimes.TryGetValue(blocks[i], out visitedTime))
                {
                    // Unvisited blocks count as older than any visited one.
                    visitedTime = float.MinValue;
                }

                if (visitedTime < pickedBlockTime)
                {
                    pickedBlock = blocks[i];
                    pickedBlockTime = visitedTime;
                    candidatesCount = 1;
                }
                else if (visitedTime == pickedBlockTime)
                {
                    // pick evenly among equally old blocks
                    candidatesCount++;
                    // The n-th tied block replaces the current pick when Range(0, n) returns 0.
                    if (RandomGenerator.Range(0, candidatesCount) == 0)
                    {
                        pickedBlock = blocks[i];
                    }
                }
            }
        }

        return pickedBlock;
    }

    #endregion

    #region costume

    /// <summary>
    /// Dresses the employee in a costume. Hired employees get it before they are initialized, which stitches their
    /// body from the costume's parts; afterwards only the costume colors change.
    /// </summary>
    public void applyCostume(EmployeeCostume costume)
    {
        this.costume = costume;

        // Before initialization, Initialize applies the colors itself.
        if (hasBeenInitialized)
        {
            updateCustomColors();
        }
    }

    /// <summary>
    /// Applies the costume's colors (as the player set them for the costume in the park, else its defaults).
    /// </summary>
    public void updateCustomColors()
    {
        if (customColors == null || costume == null || costume.customColors.Length == 0)
        {
            return;
        }

        // Cloned so that the costume asset's array is never modified.
        Color[] costumeColors = (Color[])costume.customColors.Clone();
        Color[] parkColors;
        if (gameController.park.employeeCostumeNameColorAssoc.TryGetValue(costume.getReferenceName(), out parkColors))
        {
            // Park colors override the defaults slot by slot; extra entries are ignored.
            for (int i = 0; i < parkColors.Length && i < costumeColors.Length; i++)
            {
                costumeColors[i] = parkColors[i];
            }
        }

        Color[] colors = (Color[])customColors.getColors().Clone();
        // For example, 5 colors leave room for at most 3 costume colors, in slots 2 to 4.
        for (int i = 0; i < costumeColors.Length && costumeColorsFirstSlot + i < colors.Length; i++)
        {
            colors[costumeColorsFirstSlot + i] = costumeColors[i];
        }

        customColors.setColors(colors);
    }

    #endregion

    #region serialization

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        if (costume != null)
        {
            values.Add("costume", costume.getReferenceName());
        }

        if (assignedToZone != null)
        {
            // A zone no longer in the park's list is not written.
            int zoneIndex = gameController.park.getZones().IndexOf(assignedToZone);
            if (zoneIndex >= 0)
            {
                values.Add("assignedToZone", zoneIndex);
            }
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        // the costume is needed before the body gets stitched in Person.deserialize
        object costumeName;
        if (values.TryGetValue("costume", out costumeName))
        {
            foreach (EmployeeCostume employeeCostume in costumes)
            {
                // With an unknown name the costume stays as it was, and Initialize falls back to
                // the first one.
                if (employeeCostume != null && employeeCostume.getReferenceName() == (string)costumeName)
                {
                    costume = employeeCostume;
                    break;
                }
            }
        }

        base.deserialize(context, values);

        object zoneIndex;
        if (values.TryGetValue("assignedToZone", out zoneIndex))
        {
            int index = Convert.ToInt32(zoneIndex);
            // Deferred until every object is loaded, so the park's zone list is complete. An index
            // beyond the list leaves the employee unassigned.
            Deserializer.Instance.addAfterDeserializationHandler(() =>
            {
                IList<Zone> zones = gameController.park.getZones();
                if (index < zones.Count)
                {
                    setAssignedToZone(zones[index]);
                }
            });
        }
    }

    #endregion
}
