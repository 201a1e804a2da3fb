/*
 * Lets the player mark Deco objects by selecting them with ObjectSelectionTool. Selected objects
 * and everything belonging to them get a highlight material and an overrideSceneryRatingScore of
 * -1, and deselecting resets the score to 0. On enable, every Deco with a nonzero override is
 * selected again so that earlier marks reappear. The changeObjects flag separates a user
 * deselection, which clears the mark, from the deselection done when the tab closes, which keeps
 * it.
 */
using UnityEngine;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	public class UglyObjectsTab : UIBehaviour
	{
		public Material indestructibleObjectMaterial;

		public Toggle individualSelectionToggle;

		public Toggle rectangleSelectionToggle;


		private Material indestructibleObjectMaterialInstance;

		private ObjectSelectionTool objectSelectionTool = new ObjectSelectionTool();
		private bool changeObjects = true;

		protected override void Awake()
		{
			base.Awake();
			// create instance of material
			indestructibleObjectMaterialInstance = Instantiate(indestructibleObjectMaterial);
			// HideAndDontSave keeps the copy hidden and unsaved, and the engine won't unload it on
			// its own, so OnDestroy destroys it explicitly.
			indestructibleObjectMaterialInstance.hideFlags = HideFlags.HideAndDontSave;

			this.objectSelectionTool.objectFilter = this.isValidDecoObject;
			this.objectSelectionTool.OnAddedSelectedObject += this.onAddedSelectedObject;
			this.objectSelectionTool.OnRemovedSelectedObject += this.onRemovedSelectedObject;
			this.objectSelectionTool.OnRemoved += this.onObjectSelectionToolDisabled;
			// Removing the tool from the mouse keeps the selection, so marks stay highlighted
			// after both toggles are switched off.
			this.objectSelectionTool.deselectOnRemove = false;
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			Destroy (this.indestructibleObjectMaterialInstance);

			this.changeObjects = false;
			this.objectSelectionTool.deselectAll ();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.changeObjects = true;
			foreach (var o in GameController.Instance.getSerializedObjects())
			{
				var deco = o as Deco;
				if (deco == null)
					continue;

				// Any nonzero score counts as marked. Selecting the object sets its score to -1
				// through onAddedSelectedObject.
				if (deco.overrideSceneryRatingScore != 0f)
					this.objectSelectionTool.addSelectedObject(deco);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			// Skips cleanup while the game is quitting.
			if (GameController.Instance.isQuittingGame)
				return;

			// changeObjects is cleared first, so deselectAll only removes the highlight and the -1
			// scores stay.
			this.changeObjects = false;
			this.objectSelectionTool.deselectAll();
			GameController.Instance.removeMouseTool(objectSelectionTool);
		}

		private bool isValidDecoObject(SerializedMonoBehaviour selectedObject)
		{
			return selectedObject != null && selectedObject is Deco;
		}

		private void onAddedSelectedObject(SerializedMonoBehaviour selectedObject)
		{
			if (!this.isValidDecoObject(selectedObject))
				return;

			List<SerializedMonoBehaviour> buildingComponents = new List<SerializedMonoBehaviour>();
			selectedObject.retrieveObjectsBelongingToThis(buildingComponents);

			foreach (var com in buildingComponents)
			{
				Utility.attachMaterialManagerByObject(com, "UglyObjectsSelectedObject", this.indestructibleObjectMaterialInstance, null, true);

				if (com is Deco)
					(com as Deco).overrideSceneryRatingScore = -1f;
			}
		}

		private void onRemovedSelectedObject(SerializedMonoBehaviour selectedObject)
		{
			if (selectedObject == null)
				return;

			List<SerializedMonoBehaviour> buildingComponents = new List<SerializedMonoBehaviour>();
			selectedObject.retrieveObjectsBelongingToThis(buildingComponents);

			foreach (var com in buildingComponents)
			{
				Utility.destroyMaterialManagerByObject(com, "UglyObjectsSelectedObject");
				// Scores are reset only while the tab is active; OnDisable and OnDestroy clear the
				// flag before deselecting.
				if (this.changeObjects && com is Deco)
					(com as Deco).overrideSceneryRatingScore = 0f;
			}
		}

		protected void Update(){
			if (GameController.Instance.isActiveMouseTool(objectSelectionTool))
				objectSelectionTool.tick ();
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
			// Individual selection wins if both toggles are on; with neither on, the tool is
			// removed.
			if (individualSelectionToggle.isOn)
			{
				objectSelectionTool.setMode(ObjectSelectionTool.Mode.SELECTION_INDIVIDUAL);
				GameController.Instance.enableMouseTool(objectSelectionTool);
			}
			else if (rectangleSelectionToggle.isOn)
			{
				objectSelectionTool.setMode(ObjectSelectionTool.Mode.SELECTION_BOX);
				GameController.Instance.enableMouseTool(objectSelectionTool);
			}
			else
			{
				GameController.Instance.removeMouseTool(objectSelectionTool);
			}
		}

		/// <summary>
		/// Runs when the tool is removed, so both toggles show that no selection mode is active.
		/// </summary>
		private void onObjectSelectionToolDisabled()
		{
			individualSelectionToggle.isOn = false;
			rectangleSelectionToggle.isOn = false;
		}
	}
}
