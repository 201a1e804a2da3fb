/*
 * Base class for shop buildings, holding the state they share. Opening or closing raises
 * OnStateChanged, which animates the shutters, toggles light effects and refreshes the warning pip
 * shown when an open shop has no usable path. Guests feed a moving-average satisfaction rate that
 * scales shop interest, and rejected guests are counted per month, rolled over on each month
 * change. Shops that can be cleaned gather dirtiness, which queues a cleaning job above a
 * threshold. On each decorator spawn, and whenever a neighbour changes style, connector tiles are
 * rebuilt toward adjacent paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class Shop : Block, IOpinionableObject, ICustomizableName, IResearchable, IAdvertisable, IBuildingMaintenance, IVisibilityGridEntry, IOnPreviewRendered
{
    [Serialized]
    public bool opened { get; private set; } = true;
    /// <summary>
    /// Starts closed, so the first open state animates the shutters open.
    /// </summary>
    private bool shuttersClosed = true;

    public MainThreadEvent OnStateChanged = new MainThreadEvent();
    public MainThreadEvent OnSatisfactionRateChanged { get; } = new MainThreadEvent();

    public MainThreadEvent OnCustomersCountChanged = new MainThreadEvent();
    public MainThreadEvent OnMissedCustomersLastMonthCountChanged = new MainThreadEvent();

    // integer counting the total amount of guests that entered this shop
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int customersCount { get; private set; }
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int missedCustomersLastMonthCount { get; private set; }
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int missedCustomersCurrentMonthCount { get; private set; }

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public ShopTransactionHistories transactionHistories = new ShopTransactionHistories();

    /// <summary>
    /// Always reads 0 and ignores writes unless a subclass allows cleaning.
    /// </summary>
    public float dirtiness
    {
        get
        {
            if(!this.canBeCleaned)
            {
                return 0;
            }

            return this._dirtiness;
        }
        protected set
        {
            if(!this.canBeCleaned)
            {
                return;
            }

            // Only increases can queue a cleaning job; cleaning never does.
            bool isUp = value > this._dirtiness;

            this._dirtiness = Mathf.Clamp01(value);

            if (isUp)
            {
                this.checkTriggerCleanShopJob();
            }

            // Raised on every write, even when the clamped value is unchanged.
            this.OnDirtinessChanged.raise();
        }
    }

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    public int lastCleanedTime { get; protected set; }

    /// <summary>
    /// False here; subclasses that collect dirt override it.
    /// </summary>
    public virtual bool canBeCleaned
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// requiresCleaning needs dirtiness strictly above this value, so exactly 0.75 doesn't yet
    /// count.
    /// </summary>
    public const float dirtinessThresholdNeedsCleaning = 0.75f;

    protected CleanShopJob cleanShopJob;

    [Serialized]
    private string customizedName;
    /// <summary>
    /// Cached rich-text name; set to null whenever the name changes so the getter rebuilds it.
    /// </summary>
    private string __customizedColorizedName;
    protected int instanceID;
    public event EventHandlers.OnCustomizedNameChangedHandler OnCustomizedNameChanged;

    /// <summary>
    /// Set through Unity's serialization, separate from the game's own save data.
    /// </summary>
    [UnityEngine.SerializeField]
    private float maintenanceCost;

    [Serialized]
    private BuildingMaintenancePaymentProcessor maintenancePaymentProcessor;

    private Transform shutter;
    private Material shutterMaterialInstance;

    private GameObject tile;

    // satisfaction rate
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float satisfactionRate = 0.5f;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float _dirtiness = 0;

    public MainThreadEvent OnDirtinessChanged = new MainThreadEvent();
    public MainThreadEvent OnShopCleaned = new MainThreadEvent();

    public MainThreadEvent<CleanShopJob> OnCleanShopJobStarted = new MainThreadEvent<CleanShopJob>();

    protected abstract float calculateInterest(Person person);

    public abstract ShopSettings getSettings();

    protected Parkitect.UI.InfoPip notConnectedPip;

    protected Shop()
    {}

    protected override void Awake()
    {
        base.Awake();

        // Cached for the link id in the colorized name.
        this.instanceID = GetInstanceID();

        shutter = this.transform.FindRecursive("shutter");
        if (shutter != null)
        {
            // Reading material creates a per-object copy; onKill destroys it.
            shutterMaterialInstance = shutter.GetComponent<Renderer>().material;
        }
    }

    protected override void Reset()
    {
        base.Reset();

        this.collidesWith = BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Terrain;
    }

    public override void Initialize()
    {
        base.Initialize();

        this.OnStateChanged.mainThreadEvent += this.onStateChanged;

        if (!this.dontSerialize)
        {
            // dirty fix for ride photo joboffer
            gameController.park.addShop(this);
        }

        if(!this.isPreview) 
        {
            ConnectivityMapper.Instance.triggerRemapping();
            gameController.park.visibilityGrid.add(this);
            // A newly placed shop is named after the zone it stands in, if any; loaded shops keep
            // their saved name.
            if (!this.isDeserialized)
            {
                LandPatch currentLand = gameController.park.getTerrain(this.tilePosition.x, this.tilePosition.z);
                if (currentLand != null && currentLand.Zone != null)
                {
                    this.setCustomizedName(currentLand.Zone.Name + " " + this.getName());
                }
            }
        }

        EventManager.Instance.OnMonthChanged += this.updateMissedCustomersCount;

        if(!isPreview)
        {
            // A loaded shop reuses its saved processor; a new one gets a fresh one. Either way it
            // must be linked back to this building and initialized.
            if (this.maintenancePaymentProcessor == null)
            {
                this.maintenancePaymentProcessor = new BuildingMaintenancePaymentProcessor();
            }

            this.maintenancePaymentProcessor.building = this;
            this.maintenancePaymentProcessor.initialize();
        }

        if (!this.isDeserialized)
        {
            // A new shop counts as just cleaned; a loaded one re-attaches to its existing cleaning
            // job instead of queueing another.
            this.lastCleanedTime = ParkInfo.ParkTime;
        }   
        else
        {
            this.cleanShopJob = gameController.park.jobAgency.findJob<CleanShopJob>(this);
        }

        this.updatePipState();
    }

    public void onPreviewRendered()
    {
        // Shows the shutter rolled open in preview renders.
        if(shutterMaterialInstance != null)
        {
            // Works as long as the texture is constructed with a size of 60x115, not 60x230, in Photoshop
            // The UV map is larger than it really seems in the texture, so the offset of -0.5 translates to a texture offset of -115px.
            shutterMaterialInstance.SetTextureOffset("_MainTex", new Vector2(0, -0.5f));
        }
    }

    protected override void spawnDecorators()
    {
        base.spawnDecorators();
        this.spawnCorrectTile();
    }

    public override void onNeighbouringBlockStyleChanged()
    {
        base.onNeighbouringBlockStyleChanged();
        this.spawnCorrectTile();
    }

    /// <summary>
    /// Rebuilds all connector tiles: drops the old group, then adds one connector per adjacent
    /// path, each facing that path and matching its material and colours.
    /// </summary>
    protected virtual void spawnCorrectTile()
    {
        if (this.tile != null)
        {
            // "DestroyPart" to allow for deserialization
            this.DestroyPart(this.tile);

            this.tile = null;
        }

        foreach (BlockNeighbour neighbour in this.getConnected())
        {
            if (!(neighbour.block is Path))
                continue;

            Path path = (Path)neighbour.block;

            GameObject connector = UnityEngine.Object.Instantiate<GameObject>(ScriptableSingleton<AssetManager>.Instance.pathTileMapper.tileShopConnectorGO);
            connector.GetComponent<Renderer>().sharedMaterial = path.getPathStyleContainer().getPathStyle(path.pathStyleID).material;

            if(this.tile == null)
            {
                // The parent group is made only when the first path neighbour is found, so a shop
                // with no paths has none.
                this.tile = new GameObject("Connectors");
                this.tile.transform.parent = this.transform;
                this.tile.transform.localPosition = new Vector3(0, 0.004f, 0);
            }

            connector.transform.parent = this.tile.transform;
            connector.transform.localPosition = Vector3.zero;
            connector.transform.forward = this.getAttachmentForward(neighbour.side);

            if (path.tileMeshRenderer != null)
            {
                MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
                path.tileMeshRenderer.GetPropertyBlock(propertyBlock);
                connector.GetComponent<MeshRenderer>().SetPropertyBlock(propertyBlock);
            }
            else // path is decorated
            {
                CustomColors customColors = path.GetComponent<CustomColors>();
                if (customColors != null)
                {
                    CustomColors newCC = connector.AddComponent<CustomColors>();
                    newCC.setColors(customColors.getColors(), false);
                }
            }
        }
    }

    public override Vector3 getAttachmentForward(int side)
    {
        // Shop attachments face the opposite way from the base block's.
        return -base.getAttachmentForward(side);
    }

    /// <summary>
    /// Multiplies the subclass's raw interest by a satisfaction factor between 0.1 and 1 and by any
    /// campaign multiplier, clamped to 0..1. If the sigmoid returns 0.5, the factor is 0.55, so raw
    /// interest 0.8 with multiplier 1 gives 0.44.
    /// </summary>
    public virtual float gaugeInterest(Person person)
    {
        return Mathf.Clamp01(calculateInterest(person) *
                             Mathf.Lerp(0.1f, 1f, Utility.normalizedSigmoid(0, 1, satisfactionRate)) *
                             GameController.Instance.park.getExtraCampaignInterestMultiplier(this));
    }  

    public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
    {
        // Moves the target to the nearest point just inside the tile border.
        walkTo = getClosestBorderPoint(walkFrom, 0.499f);

        Vector3 normalizedWalkTo = walkTo - tilePosition;
        // A walker whose z lies outside the tile comes from the north or south side, so x is kept
        // within 0.3–0.7 of the tile; otherwise z is. A normalized x of 0.1 moves by 0.2 to 0.3.
        if (walkFrom.z < tilePosition.z || walkFrom.z > tilePosition.z + 1)
        {
            if (normalizedWalkTo.x < getMinWalkRange())
            {
                walkTo.x += (getMinWalkRange() - normalizedWalkTo.x);
            }
            else if (normalizedWalkTo.x > getMaxWalkRange())
            {
                walkTo.x += (getMaxWalkRange() - normalizedWalkTo.x);
            }
        }
        else
        {
            if (normalizedWalkTo.z < getMinWalkRange())
            {
                walkTo.z += (getMinWalkRange() - normalizedWalkTo.z);
            }
            else if (normalizedWalkTo.z > getMaxWalkRange())
            {
                walkTo.z += (getMaxWalkRange() - normalizedWalkTo.z);
            }
        }

        return base.makeValidWalkToPosition(walkFrom, walkTo);
    }

    public override float getMinWalkRange()
    {
        return 0.3f;
    }

    public override float getMaxWalkRange()
    {
        return 0.7f;
    }

    public void receiveRating(float satisfaction)
    {
        // Each rating moves the rate 5% of the way toward it: 0.5 with a rating of 1 becomes
        // 0.525. Clamping keeps the rate within 0..1.
        this.satisfactionRate = this.satisfactionRate * 0.95f + Mathf.Clamp(satisfaction, 0f, 1f) * 0.05f;
        this.OnSatisfactionRateChanged.raise();
    }

    public float getAttractedGuests()
    {
        // Five times the satisfaction rate, so 0..5 for a rate in 0..1.
        return this.satisfactionRate * 5;
    }

    public float getSatisfactionRate()
    {
        return this.satisfactionRate;
    }

    public override bool canPathThrough() => false;
    public override bool canBeWanderedOn(Block fromBlock, Person byPerson) => false;

    public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
    {
        // For directional shops, guests may enter only from a block in front of the shop;
        // employees are exempt.
        if (this.walkableFlag == WalkableFlagType.DIRECTIONAL && !byPerson.isEmployee())
        {
            Vector3 dif = fromBlock.centerPosition - this.centerPosition; // in universal space
            dif.y = 0;
            dif.Normalize();

            return Vector3.Dot(this.cachedTransform.forward, dif) > 0;
        }

        return base.canBeSteppedOn(fromBlock, byPerson);
    }

    public virtual bool canBeUsed()
    {
        return this.opened;
    }

    protected void increaseCustomersCount()
    {
        this.customersCount++;
        this.OnCustomersCountChanged.raise();
    }

    protected virtual MonthlyTransactions.Transaction getTransactionType()
    {
        return MonthlyTransactions.Transaction.SOUVENIR;
    }

    public virtual string getAdditionalStatsString()
    {
        return string.Empty;
    }

    public void open()
    {
        // Re-opening an open shop plays no sound and raises no event; close behaves the same.
        if (this.opened)
            return;

        ScriptableSingleton<SoundAssetManager>.Instance.uiRideOpen.play2D();

        this.opened = true;
        this.OnStateChanged.raise();
    }

    protected virtual void onStateChanged()
    {
        // Unity's overloaded equality makes a destroyed shop compare equal to null, so no updates
        // run on it.
        if (this != null)
        {
            this.updateShutterState();
            this.updatePipState();
        }
    }

    public bool  canOpen(out string errorMessage)
    {
        errorMessage = String.Empty;
        return true;
    }

    protected void openShutters()
    {
        if(shutter != null && this.shuttersClosed) 
        {
            // Coroutines started by name can be stopped by name, so a running close animation is
            // cut off before opening.
            this.StopCoroutine("animateClose");
            this.StartCoroutine("animateOpen");
        }
        // The flag changes even without a shutter, so state stays consistent.
        this.shuttersClosed = false;
    }

    IEnumerator animateOpen()
    {
        var uvOffset = new Vector2(0, 0);
        // Works as long as the texture is constructed with a size of 60x115, not 60x230, in Photoshop
        // The UV map is larger than it really seems in the texture, so the offset of -0.5 translates to a texture offset of -115px.
        var targetOffset = new Vector2(0, -0.5f);

        for (float t = 0; t < 1.0f; )
        {
            t = Mathf.Clamp01(t + Time.deltaTime);

            // Lerping from the moving offset with a growing t eases into the target; t reaches 1
            // after about a second of scaled time, landing exactly on it.
            uvOffset = Vector2.Lerp(uvOffset, targetOffset, t);
            shutterMaterialInstance.SetTextureOffset("_MainTex", uvOffset);

            yield return null;
        }

        // The fully open shutter is hidden; animateClose shows it again before rolling it down.
        shutter.gameObject.SetActive(false);
    }

    public void close()
    {
        if (!this.opened)
            return;

        ScriptableSingleton<SoundAssetManager>.Instance.uiRideClose.play2D();

        this.opened = false;
        this.OnStateChanged.raise();
    }

    protected void updateShutterState()
    {
        if (this.canBeUsed())
        {
            openShutters();
        }
        else
        {
            closeShutters();
        }

        this.updateLightEffectsState();
    }

    protected void closeShutters()
    {
        if(shutter != null && !this.shuttersClosed) 
        {
            this.StopCoroutine("animateOpen");
            this.StartCoroutine("animateClose");
        }

        this.shuttersClosed = true;
    }

    IEnumerator animateClose()
    {
        shutter.gameObject.SetActive(true);

        var uvOffset = new Vector2(0,-0.5f);
        var targetOffset = new Vector2(0, 0);

        for (float t = 0; t < 1.0f;)
        {
            t = Mathf.Clamp01(t + Time.deltaTime);

            uvOffset = Vector2.Lerp(uvOffset, targetOffset, t);
            shutterMaterialInstance.SetTextureOffset("_MainTex", uvOffset);

            yield return null;
        }
    }

    public override void onOpenInfoWindow()
    {
        Parkitect.UI.ShopInfoWindow window = Parkitect.UI.UIWindowsController.Instance.spawnWindowFromPrefab<Parkitect.UI.ShopInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.shopInfoWindowGO, this);
        window.setObject(this);
    }

    public void setCustomizedName(string attractionName)
    {
        this.customizedName = attractionName;
        // Drops the cached colorized name so the next read rebuilds it.
        this.__customizedColorizedName = null;

        if (this.OnCustomizedNameChanged != null)
            this.OnCustomizedNameChanged();
    }

    public string getCustomizedName()
    {
        if (this.customizedName != null)
            return this.customizedName;
        else
            return this.getName();
    }

    public string getCustomizedColorizedName()
    {
        if (this.__customizedColorizedName == null)
            this.__customizedColorizedName = "<color=#ed7600><link=\"" + this.instanceID + "\">" + this.getCustomizedName() + "</link></color>";

        return this.__customizedColorizedName;
    }

    public string getAdvertisingName()
    {
        return this.getCustomizedName();
    }

    protected override void onKill()
    {
        base.onKill();

        if(this.maintenancePaymentProcessor != null)
        {
            this.maintenancePaymentProcessor.kill();
        }

        if (this.shutterMaterialInstance != null)
        {
            // Destroys the material copy made in Awake.
            Destroy(this.shutterMaterialInstance);
        }

        gameController.park.removeShop(this);

        if(!isPreview) 
        {
            ConnectivityMapper.Instance.triggerRemapping();
            gameController.park.visibilityGrid.remove(this);
        }

        EventManager.Instance.OnMonthChanged -= this.updateMissedCustomersCount;
    }

    public virtual List<RectTransform> getInfoUIPanels()
    {
        // Each call creates new panel instances.
        return new List<RectTransform>()
        {
            UnityEngine.Object.Instantiate<RectTransform>(ScriptableSingleton<UIAssetManager>.Instance.shopInfoPanelGO),
        };
    }

    public virtual List<RectTransform> getStatsUIPanels()
    {
        return new List<RectTransform>()
        {
            UnityEngine.Object.Instantiate<RectTransform>(ScriptableSingleton<UIAssetManager>.Instance.shopStatsPanelGO),
            UnityEngine.Object.Instantiate<RectTransform>(ScriptableSingleton<UIAssetManager>.Instance.shopFinancePanelGO),
        };
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (this.notConnectedPip != null)
        {
            Destroy(this.notConnectedPip.gameObject);
        }
    }

    /// <summary>
    /// Counts the shop as connected if any adjacent block is a path; for directional or forward
    /// shops the path must lie in front.
    /// </summary>
    protected virtual void updatePipState()
    {
        if (this.isPreview)
            return;

        bool connected = false;

        foreach (BlockNeighbour neighbour in this.getConnected())
        {
            if (!(neighbour.block is Path))
                continue;

            Path path = (Path)neighbour.block;

            if (this.walkableFlag == WalkableFlagType.DIRECTIONAL || this.walkableFlag == WalkableFlagType.FORWARD)
            {
                Vector3 dif = (path.transform.position - this.transform.position).normalized;

                connected = Vector3.Dot(this.transform.forward, dif) > 0;
                if (connected)
                    break;
            }
            else
            {
                connected = true;
            }
        }

        // The pip shows only for open, unconnected shops; it is created or removed only when that
        // state changes.
        bool showPip = !connected && this.opened;
        if (!showPip && this.notConnectedPip != null)
        {
            this.notConnectedPip.Kill();
            this.notConnectedPip = null;
        }
        else if (showPip && this.notConnectedPip == null)
        {
            this.notConnectedPip = UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipNoPath);
            this.notConnectedPip.target = this.transform;
            this.notConnectedPip.OnClicked += this.onOpenInfoWindow;
        }
    }

    protected override void onConnectivityChanged()
    {
        base.onConnectivityChanged();
        this.updatePipState();
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        // Settings come from the subclass and are saved as a nested dictionary under "settings".
        values.Add("settings", Serializer.serialize(context, getSettings()));
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // Loads into the existing settings object rather than replacing it.
        Serializer.deserialize(context, this.getSettings(), (Dictionary<string, object>)values["settings"]);
    }

    public ResearchCategoryType getResearchCategory()
    {
        return ResearchCategoryType.SHOPS;
    }

    public string getResearchReferenceName()
    {
        return getReferenceName();
    }

    public string getResearchName()
    {
        return getName();
    }

    public override bool isAvailable()
    {
        // Available in free play, in the scenario editor, or once the scenario has researched it.
        return base.isAvailable() && (GameController.Instance.park.scenario == null || GameController.Instance.park.scenario.research.isUnlocked(this.getResearchReferenceName())
            || GameController.Instance.isInScenarioEditor);
    }

    public void onGuestReject()
    {
        this.missedCustomersCurrentMonthCount++;
    }

    public void updateMissedCustomersCount()
    {
        // On month change the running count becomes last month's, and counting restarts at zero.
        this.missedCustomersLastMonthCount = this.missedCustomersCurrentMonthCount;
        this.missedCustomersCurrentMonthCount = 0;

        this.OnMissedCustomersLastMonthCountChanged.raise();
    }

    public float getRevenueLastMonth()
    {
        var entries = this.transactionHistories.getHistories();

        // Reads the entry before the newest, taking the newest as the month in progress; with
        // fewer than two entries it returns 0.
        if(entries.Count >= 2)
        {
            var historyEntry = entries[entries.Count - 2];
            return historyEntry.totalRevenue;
        }
        else
        {
            return 0;
        }
    }

    public float getProfitLastMonth()
    {
        var entries = this.transactionHistories.getHistories();

        if (entries.Count >= 2)
        {
            var historyEntry = entries[entries.Count - 2];
            return historyEntry.totalProfit;
        }
        else
        {
            return 0;
        }
    }

    public float getTotalProfit() 
    {
        float amount = 0; 

        foreach (var historyEntry in this.transactionHistories.getHistories()) 
        {
            amount += historyEntry.totalProfit;
        }

        return amount;
    }

    public float getTotalRevenue() 
    {
        float amount = 0; 

        foreach (var historyEntry in this.transactionHistories.getHistories()) 
        {
            amount += historyEntry.totalRevenue;
        }

        return amount;
    }

    public float getMaintenanceCost()
    {
        // A closed shop costs nothing to maintain.
        if (!opened) return 0;
        return maintenanceCost;
    }

    public void onMaintenancePaid(float amount)
    {
        // Recorded as a negative transaction with no transaction type.
        this.transactionHistories.addTransaction(null, -amount);
    }

    private void checkTriggerCleanShopJob()
    {
        // Automatic cleaning is queued only for open, placed shops above the threshold without a
        // valid job.
        if (!this.opened || this.isPreview || !this.requiresCleaning() || this.hasCleaningJobActive())
            return;

        this.enqueueCleaningJob(false);
    }

    public virtual void triggerClean()
    {
        // Manual cleaning skips the open and threshold checks but still avoids a second job.
        if(!(this.canBeCleaned) || this.hasCleaningJobActive()) return;
        this.enqueueCleaningJob(true);
    }

    public bool hasCleaningJobActive()
    {
        // A stored job counts only while it is still valid.
        return this.cleanShopJob != null && this.cleanShopJob.isValid();
    }

    public bool isBeingCleaned()
    {
        return this.hasCleaningJobActive() && this.cleanShopJob.state == Job.State.ACTIVE;
    }

    public bool requiresCleaning()
    {
        return this.canBeCleaned && this.dirtiness > Shop.dirtinessThresholdNeedsCleaning;
    }

    public CleanShopJob getCleaningJob()
    {
        return this.cleanShopJob;
    }

    public bool isClean()
    {
        // Anything at or below 0.01 counts as clean, so clean() stops early.
        return this.dirtiness <= 0.01f;
    }

    public virtual void clean(float cleanAmount)
    {
        // Dirtiness 0.3 cleaned by 0.295 drops to 0.005, which counts as clean and records the
        // time and raises both events.
        if(this.isClean()) return;

        this.dirtiness -= cleanAmount;
        this.dirtiness = Mathf.Clamp01(this.dirtiness);

        if(this.isClean())
        {
            this.lastCleanedTime = ParkInfo.ParkTime;
            this.OnShopCleaned.raise();
            EventManager.Instance.RaiseOnShopCleaned(this, this.cleanShopJob.manually);
        }
    }

    protected void updateLightEffectsState()
    {
        var lightEffects = GetComponentsInChildren<ILightEffect>();

        foreach (var lightEffect in lightEffects)
        {
            // Lights follow canBeUsed, so subclasses overriding it also switch the lights.
            lightEffect.setEnabled(this.canBeUsed());
        }
    }

    protected void enqueueCleaningJob(bool manually)
    {
        // Kept in cleanShopJob so hasCleaningJobActive and isBeingCleaned can track it.
        this.cleanShopJob = new CleanShopJob(this, manually);
        gameController.park.jobAgency.addJob(this.cleanShopJob);
        this.OnCleanShopJobStarted.raise(this.cleanShopJob);
    }

    // VISIBILITY GRID
    public VisibilityGridEntryData visibilityGridData { get; set; }

    public VoxelizeInstruction getVoxelizeInstruction()
    {
        // Voxelized as solid and opaque at the shop's current transform.
        return new VoxelizeInstruction {
            flags = VisibilityGridObjectTypeFlag.SOLID_OPAQUE,
            obj = this,
            localToWorldMatrix = this.transform.localToWorldMatrix
        };
    }

    public virtual VisualScoreInfo getVisualScore()
    {
        // Default visual score for shops; subclasses may override.
        return new VisualScoreInfo(0.05f);
    }
}
