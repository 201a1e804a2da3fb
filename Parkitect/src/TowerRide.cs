/*
 * A flat ride with an adjustable-height tower built from stacked section prefabs. setHeight is
 * called from a height handle spawned while editing. It rounds the requested height to the step
 * size, checks for space when raising, clamps the height, charges or refunds per unit, and then
 * spawnSections rebuilds every section, the top piece and the bounding box. Excitement, intensity
 * and nausea scale with height relative to idealHeight. The ride cannot open until its height has
 * been changed at least once or it was loaded from a save.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public abstract class TowerRide : FlatRide {
    [SerializeField] protected Transform car;
    [SerializeField] protected float baseHeight = 2;
    [SerializeField] private float minHeight = 3f;
    [SerializeField] private float maxHeight = 50;
    [SerializeField] private float heightStepSize = 1;
    [SerializeField] private float pricePerPiece = 25;

    [SerializeField]
    [Tooltip("At this height the ride will have the given ratings. For lower/higher towers the ratings will scale down/up accordingly")]
    private float idealHeight = 20;

    /// <summary>
    /// Tower height in world units. A new ride starts at minHeight.
    /// </summary>
    [NonSerialized][Serialized] private float height = 3f; 
    
    [SerializeField] private GameObject topSectionGO;
    [SerializeField] protected GameObject[] midSectionsGOs;
    private List<GameObject> sections = new List<GameObject>();
    [SerializeField] private float additionalTopSectionHeight;
    [SerializeField] private BoundingBox towerBoundingBox;

	public CaldavoEvent buildSection;
    public CaldavoEvent destroySection;

	/// <summary>
	/// Set by any height change and by loading. canOpen refuses to open while it is false.
	/// </summary>
	private bool heightHasBeenChanged;
    private TowerRideHeightHandle heightHandle;

    /// <summary>
    /// The car is attached to the ride root at zero offset before base.Awake runs.
    /// </summary>
    protected override void Awake() {
        car.parent = transform;
        car.localPosition = Vector3.zero;
        car.localRotation = Quaternion.identity;
        
        base.Awake();
    }

    protected override void Reset() {
        base.Reset();
        buildSection = new CaldavoEvent() {
            mObject = ScriptableSingleton<SoundAssetManager>.Instance.towerBuildSection.mObject
        };
        destroySection = new CaldavoEvent() {
            mObject = ScriptableSingleton<SoundAssetManager>.Instance.towerDestroySection.mObject
        };
    }

    /// <summary>
    /// A freshly placed tower starts at minHeight. A loaded tower keeps its saved height and counts
    /// as already adjusted.
    /// </summary>
    public override void Initialize() {
        base.Initialize();

        if (!isDeserialized) {
            height = minHeight;
        }
        else {
            heightHasBeenChanged = true;
        }

        spawnSections();
    }

    public override bool canOpen(out string errorMessage) {
        bool returnValue = base.canOpen(out errorMessage);
        if (!returnValue) { //if we can't even open for other reasons
            return returnValue;
        }

        if (!heightHasBeenChanged) {
            errorMessage =
                I18N.GetString("You need to adjust the height of this ride before it can be opened.");
            return false;
        }

        return returnValue;
    }

    protected virtual void spawnSections() {
        foreach (GameObject obj in sections) {
            DestroyPart(obj);
        }

        sections.Clear();

        // Example: height 10, baseHeight 2 and step 1 give round(7) = 7 mid sections at heights
        // 2–8, with the top at 9. At height 3, no mid sections are built and only the top sits at
        // 2.
        int extraSections = Mathf.RoundToInt((height - baseHeight - 1) / heightStepSize);
        for (int i = 0; i < extraSections; i++) {
            float sectionHeight = baseHeight + i * heightStepSize;
            GameObject newSection = Instantiate(getSectionGO(i, sectionHeight));
            newSection.transform.parent = transform;
            newSection.transform.localRotation = Quaternion.identity;
            newSection.transform.localPosition = new Vector3(0, sectionHeight, 0);

            sections.Add(newSection);
        }

        GameObject topSection = Instantiate(topSectionGO);
        topSection.transform.parent = transform;
        topSection.transform.localRotation = Quaternion.identity;
        topSection.transform.localPosition = new Vector3(0, height - 1, 0);

        sections.Add(topSection);


        Bounds localBounds = towerBoundingBox.bounds;
        // Only the top of the bounding box follows the height, extended by the extra top-section
        // height.
        localBounds.max = new Vector3(localBounds.max.x, height + additionalTopSectionHeight, localBounds.max.z);
        towerBoundingBox.setBounds(localBounds);

        CustomColorsAbstract customColorsAbstract = GetComponent<CustomColorsAbstract>();
        if (customColorsAbstract != null) {
            customColorsAbstract.apply();
        }

        updateLightEffectsState();
        setLightColors(lightColors);
        MouseCollisions.Instance.addColliders(this);
    }

    protected virtual GameObject getSectionGO(int sectionIndex, float sectionHeight) {
        // Cycles through the mid-section prefabs by index.
        return midSectionsGOs[sectionIndex % midSectionsGOs.Length];
    }

    public float getMinHeight() {
        return minHeight;
    }
    
    public float getHeight() {
        return height;
    }

    public float getBaseHeight() {
        return baseHeight;
    }
    
	public float getHeightStepSize() {
        return heightStepSize;
    }
	
	public Vector3 getTop() {
        return transform.position + Vector3.up * getHeight();
    }

    /// <summary>
    /// The requested value is rounded to a multiple of heightStepSize before any check.
    /// </summary>
    public virtual void setHeight(float height) {
        height = MathUtility.roundToNearest(height, heightStepSize);

        
        // Only raising checks for space. Lowering always frees room.
        if (height > this.height) {
            Bounds boundsToSpawn = towerBoundingBox.bounds;
            boundsToSpawn.max = new Vector3(boundsToSpawn.max.x, height + additionalTopSectionHeight, boundsToSpawn.max.z);
            // The box is in local space, so the tower's position is added to test it against the
            // world.
            boundsToSpawn.center = boundsToSpawn.center + transform.position;

            List<GameObject> collisionsWithMe = new List<GameObject>();
            Collisions.Instance.getColliding(collisionsWithMe, boundsToSpawn, collidesWith);

            for (int i = 0; i < collisionsWithMe.Count; i++) {
                // Any collision with an object outside this tower's hierarchy aborts the change,
                // with no cost and no rebuild.
                if (!collisionsWithMe[i].transform.IsChildOf(transform)) {
                    Debug.Log("colliding with " + collisionsWithMe[i].transform, collisionsWithMe[i].transform);
                    ErrorMessageController.showErrorMessage(I18N.GetString("There's not enough space for raising this tower any higher."));
                    return;
                }
            }
        }

        float currentHeight = this.height;
        // Clamped after the space check, so that check used the unclamped rounded height.
        this.height = Mathf.Clamp(height, minHeight, maxHeight);
        if (height != currentHeight) {
	        heightHasBeenChanged = true;
        }
        
        // Example: raising from 10 to 15 at 25 per piece gives −125, which is charged. Lowering
        // from 15 to 10 gives +125, which is refunded.
        float costs = -(this.height - currentHeight) * pricePerPiece;
        if (costs != 0) {
            GameController.Instance.park.parkInfo.moneyTransaction(costs, MonthlyTransactions.Transaction.CONSTRUCTION);
            MoneyLabelMerger.Instance.AddLabel(new MoneyLabelMerger.MoneyLabel() {
                money = costs,
                worldPosition = getTop(),
                speed = MoneyLabelMerger.MoneyLabel.Speed.SLOW
            });
        }

        // Rebuilds even when the height did not change.
        spawnSections();
    }

    public override void onStartEditing() {
        base.onStartEditing();

        // The handle exists only while editing and is destroyed in onStopEditing.
        heightHandle = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.towerRideHeightHandleGO);
        heightHandle.setTowerRide(this);
    }

    public override void onStopEditing() {
        base.onStopEditing();
        if (heightHandle != null) {
            Destroy(heightHandle.gameObject);
        }
    }

    public override void onStopRide() {
        base.onStopRide();
        if (!statsAreOutdated) {
            approximateRideDuration = duration; //set that this ride session is as reliable as calculation
        }
    }

    public override float getExcitementRating() {
        return base.getExcitementRating() * getHeightRatingMultiplicator();
    }

    public override float getIntensityRating() {
        return base.getIntensityRating() * getHeightRatingMultiplicator();
    }

    public override float getNauseaRating() {
        return base.getNauseaRating() * getHeightRatingMultiplicator();
    }

    /// <summary>
    /// Below ideal, with d = 1 − height/ideal and p = 0.4, the result is 1 − (d − dp)/(p − 2dp +
    /// 1). Example: height 10 with ideal 20 gives d = 0.5, so 1 − 0.3/1 = 0.7. Above ideal it is
    /// the square root: height 45 gives 1.5. Both give 1 at the ideal height.
    /// </summary>
    private float getHeightRatingMultiplicator() {
        float multiplicator = height / idealHeight;
        if (multiplicator < 1) {
            float resultDown = 1 - multiplicator;
            float power = 0.4f;
            return 1-(resultDown - resultDown * power) / (power - resultDown * 2 * power + 1);
        }
        return Mathf.Sqrt(multiplicator);
    }

    /// <summary>
    /// The base price includes the tower pieces up to the minimum height.
    /// </summary>
    public override float getBasePrice() {
        return price + minHeight * pricePerPiece;
    }
}
