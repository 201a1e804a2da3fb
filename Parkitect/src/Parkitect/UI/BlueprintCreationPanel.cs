/*
 * Lets the player pick park objects for a new blueprint with a selection tool in individual or box
 * mode, chosen by two toggles. Each accepted object, and every object belonging to it, gets a
 * highlight material that pulses every frame, and the create button is enabled while anything is
 * selected. createBlueprint serializes the selection and shows an error window if it exceeds the
 * blueprint's bit budget; otherwise it opens the save window, whose save event clears the
 * selection. The selection is cleared when the panel is disabled or a blueprint is saved.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Parkitect.UI
{
	public class BlueprintCreationPanel : UIBehaviour
	{
		public Button createButton;
		public Slider remainingSpaceSlider;
		public Material currentlySelectedSegmentMaterial;
		public Toggle individualSelectionToggle;
		public Toggle rectangleSelectionToggle;
		private ObjectSelectionTool objectSelectionTool = new ObjectSelectionTool();
		private Material currentlySelectedSegmentMaterialInstance;
		/// <summary>
		/// Phase of the highlight pulse in radians, advanced by unscaled time so the pulse keeps
		/// running whether the game is paused or sped up.
		/// </summary>
		private float ghostPulse;
		protected override void Awake()
		{
			base.Awake();
			ObjectPoolExtensions.CreatePool<BlueprintBuilderEntry>(ScriptableSingleton<UIAssetManager>.Instance.blueprintBuilderEntryGO);
			// Each panel highlights through its own copy of the material, hidden from the scene
			// and not saved, and destroys that copy in OnDestroy.
			this.currentlySelectedSegmentMaterialInstance = UnityEngine.Object.Instantiate<Material>(this.currentlySelectedSegmentMaterial);
			this.currentlySelectedSegmentMaterialInstance.hideFlags = HideFlags.HideAndDontSave;
			this.createButton.interactable = false;
			this.objectSelectionTool.objectFilter = new ObjectSelectionTool.ObjectFilter(BlueprintCreationUtility.isValidBlueprintObject);
			this.objectSelectionTool.OnAddedSelectedObject += new ObjectSelectionTool.OnAddedSelectedObjectHandler(this.onAddedSelectedObject);
			this.objectSelectionTool.OnRemovedSelectedObject += new ObjectSelectionTool.OnRemovedSelectedObjectHandler(this.onRemovedSelectedObject);
			this.objectSelectionTool.OnRemoved += new AbstractMouseTool.OnRemovedHandler(this.onObjectSelectionToolDisabled);
			// Objects stay selected when the tool is removed, so turning both toggles off leaves
			// the selection and its highlights in place.
			this.objectSelectionTool.deselectOnRemove = false;
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
			UnityEngine.Object.Destroy(this.currentlySelectedSegmentMaterialInstance);
		}
		protected override void OnEnable()
		{
			base.OnEnable();
			foreach (SerializedMonoBehaviour selectedObject in this.objectSelectionTool.getSelectedObjects())
			{
				this.onAddedSelectedObject(selectedObject);
			}
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			// During shutdown the tool is not removed and the selection is not cleared.
			if (GameController.Instance.isQuittingGame)
			{
				return;
			}
			GameController.Instance.removeMouseTool(this.objectSelectionTool);
			this.deselectAll();
		}
		protected void Update()
		{
			this.ghostPulse += Time.unscaledDeltaTime * 5f;
			// The brightness factor is 0.5 plus 0.125 times (1 + sin), so it swings between 0.5
			// and 0.75; at 5 radians per second one full pulse takes about 1.26 seconds.
			this.currentlySelectedSegmentMaterialInstance.color = Color.white * (0.5f + (1f + Mathf.Sin(this.ghostPulse)) * 0.125f);
			if (GameController.Instance.isActiveMouseTool(this.objectSelectionTool))
			{
				this.objectSelectionTool.tick();
			}
		}
		public void onChangeIndividualSelection(bool enabled)
		{
			this.changeSelectionTool();
		}
		public void onChangeRectangleSelection(bool enabled)
		{
			this.changeSelectionTool();
		}
		private void changeSelectionTool()
		{
			// Both toggle handlers ignore their argument and read both toggles: individual mode
			// wins if both are on, and the tool is removed when neither is.
			if (this.individualSelectionToggle.isOn)
			{
				this.objectSelectionTool.setMode(ObjectSelectionTool.Mode.SELECTION_INDIVIDUAL);
				GameController.Instance.enableMouseTool(this.objectSelectionTool);
			}
			else if (this.rectangleSelectionToggle.isOn)
			{
				this.objectSelectionTool.setMode(ObjectSelectionTool.Mode.SELECTION_BOX);
				GameController.Instance.enableMouseTool(this.objectSelectionTool);
			}
			else
			{
				GameController.Instance.removeMouseTool(this.objectSelectionTool);
			}
		}
		private void onObjectSelectionToolDisabled()
		{
			// Runs when the tool is removed, so the toggles no longer show a mode that is off.
			this.individualSelectionToggle.isOn = false;
			this.rectangleSelectionToggle.isOn = false;
		}
		public void deselectAll()
		{
			this.objectSelectionTool.deselectAll();
		}
		private void onAddedSelectedObject(SerializedMonoBehaviour selectedObject)
		{
			// Selected objects that fail the blueprint check get no highlight and leave the create
			// button as it was.
			if (!BlueprintCreationUtility.isValidBlueprintObject(selectedObject))
			{
				return;
			}
			List<SerializedMonoBehaviour> belongingObjects = new List<SerializedMonoBehaviour>();
			selectedObject.retrieveObjectsBelongingToThis(belongingObjects);
			// The highlight is attached under a fixed key, and onRemovedSelectedObject removes it
			// by that same key.
			foreach (SerializedMonoBehaviour belongingObject in belongingObjects)
			{
				Utility.attachMaterialManagerByObject(belongingObject, "BlueprintCreatorSelectedObject", this.currentlySelectedSegmentMaterialInstance, null, true);
			}
			this.onSelectionChanged();
		}
		private void onRemovedSelectedObject(SerializedMonoBehaviour selectedObject)
		{
			if (selectedObject == null)
			{
				return;
			}
			List<SerializedMonoBehaviour> belongingObjects = new List<SerializedMonoBehaviour>();
			selectedObject.retrieveObjectsBelongingToThis(belongingObjects);
			foreach (SerializedMonoBehaviour belongingObject in belongingObjects)
			{
				Utility.destroyMaterialManagerByObject(belongingObject, "BlueprintCreatorSelectedObject");
			}
			this.onSelectionChanged();
		}
		private void onSelectionChanged()
		{
			this.createButton.interactable = this.objectSelectionTool.getSelectedObjects().Count > 0;
		}
		private void updateRemainingSpace()
		{
			BlueprintSerializer blueprintSerializer = new BlueprintSerializer(BlueprintCreationUtility.collectBlueprintedObjects(this.objectSelectionTool.getSelectedObjects(), false), "A rather long name to take up some space in the serialized data, just to make sure there's enough space");
			byte[] serialized = blueprintSerializer.getSerialized();
			long usedBits = serialized.Length * 8;
			long availableBits = BlueprintSerializer.getAvailableBitsCount();
			this.remainingSpaceSlider.maxValue = availableBits;
			this.remainingSpaceSlider.value = (availableBits - usedBits);
			this.createButton.interactable = usedBits < availableBits;
		}
		public void createBlueprint()
		{
			List<SerializedMonoBehaviour> serializedObjects = BlueprintCreationUtility.collectBlueprintedObjects(this.objectSelectionTool.getSelectedObjects(), true);
			// The long fixed name is serialized along with the objects so the measured size
			// includes room for a name.
			BlueprintSerializer blueprintSerializer = new BlueprintSerializer(serializedObjects, "A rather long name to take up some space in the serialized data, just to make sure there's enough space");
			byte[] serialized = blueprintSerializer.getSerialized();
			// Bytes become bits for the budget check: 1,000 bytes is 8,000 bits, and a size
			// exactly equal to the budget is accepted.
			long usedBits = serialized.Length * 8;
			long availableBits = BlueprintSerializer.getAvailableBitsCount();
			if (usedBits > availableBits)
			{
				Debug.LogError("Not enough space available in blueprint! Required: " + usedBits + ", available: " + availableBits);
				ErrorWindow.launch(I18N.GetString("There's not enough space available in a blueprint for all the objects you selected. Please deselect some objects.\n(There are {0} data blocks available, but you're trying to use {1}.)", new object[]
				{
					TextUtility.formatNumber(availableBits),
					TextUtility.formatNumber(usedBits)
				}), null);
				return;
			}
			SaveBlueprintWindow saveBlueprintWindow = UIWindowsController.Instance.spawnWindowFromPrefab<SaveBlueprintWindow>(ScriptableSingleton<UIAssetManager>.Instance.saveBlueprintWindowGO, null);
			saveBlueprintWindow.serializedObjects = serializedObjects;
			saveBlueprintWindow.OnSaved += new SaveBlueprintWindow.OnSavedHandler(this.onSavedBlueprint);
		}
		private void onSavedBlueprint(BlueprintFile blueprintFile)
		{
			this.deselectAll();
		}
	}
}
