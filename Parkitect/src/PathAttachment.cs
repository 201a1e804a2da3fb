/*
 * Gives an object that sits on a path tile its link to that path, a vandalized state and its
 * research entry. Initialize registers the attachment with its path and records the untilted
 * rotation, and onKill unregisters it. vandalize and repair flip the flag, rerun
 * updateVandalizedState to tilt or straighten the object and swap its mesh, and tell the path to
 * recount its vandalized objects; repair also charges the park. The stored rotation is what gets
 * saved, so the random tilt never reaches serialization.
 */
using UnityEngine;


[SerializedPosition] [SerializedRotation]
public class PathAttachment : BuildableObject , IResearchable {
	private Quaternion serializedRotation;
	public bool canBuildOnSlopes;
	public bool canBuildOnQueues;
	public bool canBuildAcrossPaths;

	public Mesh brokenModel;
	private Mesh originalMesh;

	[DecoResearchCategoryProperty]
	public string researchPackage = "uncategorized";

	public CaldavoEvent vandalizeSound = new CaldavoEvent();

	public CachedTransform cachedTransform { get; private set; }

	[SerializedReference]
	public Path path { get; private set; }

	[Serialized] [DontSerializeIfValue(false)] [DontSerializeIn(SerializationContext.Context.Blueprint)]
	public bool hasBeenVandalized { get; private set; }
	
    protected override void Awake() {
        base.Awake();

        cachedTransform = new CachedTransform(transform);
    }

	public override void Initialize() {
		base.Initialize();
		// Previews are not registered, so a ghost never shows up in the path's attachment list.
		if (!isPreview && path != null) {
			path.addAttachment(this);
		}

        // Captured before updateVandalizedState, which rebuilds the tilt from this rotation;
        // reading it after a tilt would make that tilt part of the base.
        serializedRotation = transform.rotation;

        updateVandalizedState();
	}

	protected override void onKill() {
		base.onKill();
		if (path != null) {
			path.onAttachmentRemoved(this);
		}
	}

	// called after being built
	public void attachToPath(Path path) {
		this.path = path;
	}

	public override SerializedMonoBehaviour getRootObject() {
		// An attachment without a path has no root object, so null is returned instead of reaching
		// through path.
		if (path == null) {
			return null;
		}

		return path.getRootObject();
	}
	
	public virtual int getFacingDirection() {
		return 1;
	}

	public virtual bool isVandalizable() {
		return true;
	}

	public virtual bool canBeVandalized() {
		return !hasBeenVandalized
			&& isVandalizable()
			&& GameController.Instance.park.getTerrain(cachedTransform.position).BelongsToPark;
	}
		
	public virtual void vandalize() {
		if (hasBeenVandalized) {
			return;
		}

		hasBeenVandalized = true;

        updateVandalizedState();

        // Expects the attachment to be on a path; the path keeps its own count of vandalized
        // objects.
        path.updatedVandalizedObjectsCount();

        vandalizeSound.playFlat(transform);
    }

	public virtual void repair() {
		if (!hasBeenVandalized) {
			return;
		}

		hasBeenVandalized = false;


		// getRealPrice is charged as a negative construction transaction, and the same amount is
		// shown negative on the floating money label.
		var price = getRealPrice();
		gameController.park.parkInfo.moneyTransaction(-price, MonthlyTransactions.Transaction.CONSTRUCTION);

		updateVandalizedState();

		path.updatedVandalizedObjectsCount();

		var particleGO = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.pathAttachmentRepairParticlesGO);
		particleGO.transform.parent = transform;
		particleGO.transform.localPosition = Vector3.zero;
		particleGO.transform.localRotation = Quaternion.identity;
		// The repair particles are parented to the attachment and destroyed after 10 seconds.
		Destroy(particleGO, 10f);
		ScriptableSingleton<SoundAssetManager>.Instance.vandalismRepairSound.playFlat(transform);

		var moneyLabel = GameObject.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
		moneyLabel.worldPosition = transform.position;
		moneyLabel.setMoney(-price);
		moneyLabel.floatAwaySlow();
	}

	public virtual bool canBeUsed() {
		return !hasBeenVandalized;
	}

	protected virtual void updateVandalizedState() {
		var meshFilter = GetComponent<MeshFilter>();

		if (hasBeenVandalized) {
			// Starting from the stored rotation each time keeps repeated vandalism from stacking
			// tilts.
			transform.rotation = serializedRotation;
            // Random tilt: 4 to 10 degrees about x and 4 to 8 about y, each with a random sign,
            // plus -5 to 5 about z; for example (7, -5, 2).
            transform.Rotate(Random.Range(4f, 10f) * (Random.value > .5f? 1 : -1), Random.Range(4f, 8f) * (Random.value > .5f? 1: -1) , Random.Range(-5f, 5f));

                
            if (brokenModel != null && meshFilter != null) {
				// The current mesh is kept so the else branch can put it back after repair.
				originalMesh = meshFilter.sharedMesh;
				meshFilter.sharedMesh = brokenModel;
			}


        }
        else {
			transform.rotation = serializedRotation;

            if (originalMesh != null) {
				meshFilter.sharedMesh = originalMesh;
			}
        }

		var lightControllers = GetComponentsInChildren<LightController>();
		foreach (var lightController in lightControllers) {
		    // Lights whose nearest SerializedMonoBehaviour parent is another object, such as a
		    // nested attachment, are left alone.
		    if(lightController.GetComponentInParent<SerializedMonoBehaviour>() != this)
		        continue;

			lightController.setIsBroken(hasBeenVandalized);
		}
	}

    public override Quaternion getRotationForSerialization() {
		return serializedRotation;
	}

    public override Builder instantiateBuilder() {
		var builder = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.pathAttachmentBuilderGO);
		builder.setBuiltObject(this);
		return builder;
	}

	public ResearchCategoryType getResearchCategory() {
		return ResearchCategoryType.DECO;
	}

	public string getResearchReferenceName() {
		return researchPackage;
	}

	public string getResearchName() {
		return I18N.GetString(researchPackage);
	}

	
	public override bool isAvailable() {
		// Available when the base allows it and there is no game controller, park or scenario to
		// check against, when the research package is unlocked, or in the scenario editor; the ?.
		// makes a missing park count as no scenario.
		return base.isAvailable() && (GameController.Instance == null || GameController.Instance.park?.scenario == null || GameController.Instance.park.scenario.research.isUnlocked(getResearchReferenceName()) || GameController.Instance.isInScenarioEditor);
	}
}
