/*
 * Drives the path placement tool: three path kinds (regular, employee and queue), a panel of style
 * entries for the chosen kind, a color picker and the ghost preview. Each toggle method switches
 * the prefab and calls loadPathTypes, which rebuilds the style panel from the matching
 * AssetManager container and reselects the style last used for that kind. Selecting a style entry
 * stores it in pathStyleEntry, which applyPathStyle then stamps onto every new block and the
 * ghost. Queue blocks get dontConnect set while they are drawn and cleared in onAfterBuild, where
 * their connections are recalculated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class PathBuilder : ConnectedBlockBuilder {
	public Parkitect.UI.PathStyleEntry pathStyleEntryGO;
	public Toggle[] pathTypeToggles;
	public Parkitect.UI.ColorPickerButton colorPickerButton;
	public CanvasGroup buildButtonsCanvasGroup;
	public RectTransform pathStyleContentPanel;
	public Material customColorsMaskedDiffuseUnlitMaterial;

	/// <summary>
	/// One remembered style index per PathType, sized from the enum so each kind has a slot; being
	/// static, it keeps the choice across builder instances.
	/// </summary>
	public static int[] lastSelectedPathStyle = new int[Enum.GetNames(typeof(PathType)).Length];

	enum PathType {
		PATH,
		EMPLOYEE_PATH,
		QUEUE,
	}

	private PathType pathType = PathType.PATH;

	private Parkitect.UI.PathStyleEntry pathStyleEntry;

	protected override void Awake() {
		base.Awake();

		togglePath(true);
		loadPathTypes();

		colorPickerButton.OnColorChanged += onColorsChangedHandler;
	}

    public Prefabs getPathPrefab() {
        return objectPrefab;
    }

    public string getPathStyleID() {
        return pathStyleEntry.pathStyle.identifier;
    }

    private void loadPathTypes() {
		// Children are detached before Destroy because Unity destroys objects at the end of the
		// frame; detached entries no longer sit in the panel, so sibling indices of the new
		// entries start at 0.
		for (var i = pathStyleContentPanel.childCount - 1; i >= 0; i --) {
			var child = pathStyleContentPanel.GetChild(i);
			child.SetParent(null);
			Destroy(child.gameObject);
		}

		var assetManager = ScriptableSingleton<AssetManager>.Instance;
		PathStyleContainer pathStyleContainer = assetManager.pathStyles;
		if (pathType == PathType.EMPLOYEE_PATH) {
			pathStyleContainer = assetManager.employeePathStyles;
		} else if (pathType == PathType.QUEUE) {
			pathStyleContainer = assetManager.queueStyles;
		}

		var pathStyles = pathStyleContainer.getPathStyles();

		// load path styles
        var pathStyleEntries = new Parkitect.UI.PathStyleEntry[pathStyles.Count];
		var i2 = 0;
        foreach (var pathStyle in pathStyles) {
            pathStyleEntries[i2++] = addPathStyleEntry(pathStyle);
        }

        // reselect last used path style
        pathStyleEntries[lastSelectedPathStyle[(int) pathType]].GetComponent<Toggle>().isOn = true;
	    
        setToggleColors();

		instantiateGhost();
    }

    private void onColorsChangedHandler(int index) {
        // The picker's array is cloned so the entry does not share the same array with the picker.
        pathStyleEntry.applyCustomColors((Color[]) colorPickerButton.getColors().Clone(), customColorsMaskedDiffuseUnlitMaterial);
        updateGhostPreview();
    }

    public void togglePath(bool enabled) {
		if (enabled) {
		    pathType = PathType.PATH;

		    objectPrefab = Prefabs.Path;
		    setBuiltObject(ScriptableSingleton<AssetManager>.Instance.getPrefab(objectPrefab) as BuildableObject);

            loadPathTypes();
        }
    }

    public void toggleEmployeePath(bool enabled) {
		if (enabled) {
		    pathType = PathType.EMPLOYEE_PATH;

		    objectPrefab = Prefabs.EmployeePath;
		    setBuiltObject(ScriptableSingleton<AssetManager>.Instance.getPrefab(objectPrefab) as BuildableObject);

		    loadPathTypes();
        }
    }

    public void toggleQueue(bool enabled) {
		if (enabled) {
		    pathType = PathType.QUEUE;

		    objectPrefab = Prefabs.Queue;
		    setBuiltObject(ScriptableSingleton<AssetManager>.Instance.getPrefab(objectPrefab) as BuildableObject);

		    loadPathTypes();
        }
    }

    private void setToggleColors() {
	    foreach (var toggle in pathTypeToggles) {
            var colors = toggle.colors;
            var c = colors.normalColor;

			// Selected path-type toggles are drawn fully opaque and the others at 0.35 alpha.
			c.a = toggle.isOn ? 1 : 0.35f;

            colors.normalColor = c;
	        toggle.colors = colors;
	    }
	}


	private Parkitect.UI.PathStyleEntry addPathStyleEntry(PathStyle pathStyle) {
		var entry = Object.Instantiate(pathStyleEntryGO);
		entry.setPathStyle(pathStyle);

		// Styles with custom colors get their default colors applied to the entry right away.
		if(entry.hasCustomColors())
			entry.applyCustomColors(entry.getCustomColors(), customColorsMaskedDiffuseUnlitMaterial);

		var toggle = entry.GetComponent<Toggle>();
		toggle.group = pathStyleContentPanel.GetComponent<ToggleGroup>();

	    toggle.onValueChanged.AddListener((bool selected) => {
	        // The index is recorded on every value change, before checking whether the toggle was
	        // turned on or off.
	        lastSelectedPathStyle[(int) pathType] = entry.transform.GetSiblingIndex();

	        if (selected) {
	            pathStyleEntry = entry;

                // Enable/Disable custom colors picker
                colorPickerButton.gameObject.SetActive(entry.hasCustomColors());

                // The picker is loaded with the style's colors; the -1 argument is passed as-is to
                // setPalette.
                if (entry.hasCustomColors())
	                colorPickerButton.setPalette(entry.getCustomColors(), -1);

                updateGhostPreview();
            }
		});

		// Add to tile selection panel, but keep the local properties of the RectTransform
		entry.GetComponent<RectTransform>().SetParent(pathStyleContentPanel, false);

		return entry;
	}

    protected override ConnectedBlock instantiateNewBlock(Vector3 position, float slopeHeight, Vector3 slopeDirection) {
		// A result that is not a Path becomes null here, and applyPathStyle then skips it.
		var instance = base.instantiateNewBlock(position, slopeHeight, slopeDirection) as Path;

		applyPathStyle(instance);

		// Queues are kept from connecting while the drag is still in progress; onAfterBuild undoes
		// this.
		if (instance is Queue) {
			(instance as Queue).dontConnect = true;
		}

		return instance;
	}

	protected override void onNewGhostInstantiated(BuildableObject builableObjectInstance) {
		base.onNewGhostInstantiated(builableObjectInstance);
		applyPathStyle(builableObjectInstance as Path);
	}

	private void applyPathStyle(Path path) {
		if (path == null) {
			return;
		}

		path.changePathStyle(getPathStyleID());

		var customColors = path.GetComponent<CustomColors>();
		if (customColors != null) {
			// The path gets the colors of the selected style entry, not the picker's; picker
			// changes reach the entry through onColorsChangedHandler.
			customColors.setColors(pathStyleEntry.getCustomColors(), false);
		}
	}

    private void updateGhostPreview() {
	    if (ghost == null) {
	        return;
        }

	    var path = ghost.GetComponentInChildren<Path>();

        if (path != null) {
            applyPathStyle(path);
	        path.updateTile();
        }
	}

	// intercepting deleting of a queue node to prevent it from reconnecting
	protected override void deleteBlock(ConnectedBlock block) {
		// A queue being deleted has dontConnect cleared before base.deleteBlock runs.
		if (block is Queue) {
			(block as Queue).dontConnect = false;
		}

		base.deleteBlock(block);
	}


	// intercepting block being drawn to set dontConnect
	protected override ConnectedBlock drawDelete(Vector3 position, Vector3 slopeDirection, float slopeHeight, int i, int length, out BuildableObject.CanBuild canBuild) {
		ConnectedBlock instance = base.drawDelete(position, slopeDirection, slopeHeight, i, length, out canBuild);

		if (instance is Queue) {
			(instance as Queue).dontConnect = true;
		}

		return instance;
	}

	// fixing reenabling of queue's connections after being built
	protected override void onAfterBuild(List<BuildableObject> builtObjectInstances) {
		// Only queues are touched; other built objects get no connection fix-up.
		foreach (var buildableObject in builtObjectInstances) {
			if (buildableObject is Queue) {
				var queue = buildableObject as Queue;
				queue.dontConnect = false;
				queue.recalculateConnections();
			}
		}
	}

	protected override bool isBlockCorrectTypeForThisBuilder(Block block) {
		// Transport system blocks are rejected even when the base builder would accept them.
		return base.isBlockCorrectTypeForThisBuilder(block) && !(block is TransportSystem);
	}

}
