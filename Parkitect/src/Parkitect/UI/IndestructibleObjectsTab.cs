/*
 * Lets the player mark buildable objects as indestructible by selecting them with an object
 * selection tool, in single or box mode chosen by two toggles. The selected object and every
 * object belonging to it get a highlight material and have isMarkedIndestructible set, and
 * deselecting clears both. On enable, the tool's selection is rebuilt from the objects already
 * marked. On disable or destroy, changeObjects is turned off before the selection is dropped, so
 * the marks are kept.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Parkitect.UI
{
	public class IndestructibleObjectsTab : UIBehaviour
	{
		protected override void Awake()
		{
			base.Awake();
			// A private copy of the material highlights the selected objects and is destroyed
			// along with this tab. Its hide flags keep it out of the hierarchy and out of saving.
			this.indestructibleObjectMaterialInstance = UnityEngine.Object.Instantiate<Material>(this.indestructibleObjectMaterial);
			this.indestructibleObjectMaterialInstance.hideFlags = HideFlags.HideAndDontSave;
			this.objectSelectionTool.objectFilter = new ObjectSelectionTool.ObjectFilter(this.isValidBuildableObject);
			this.objectSelectionTool.OnAddedSelectedObject += this.onAddedSelectedObject;
			this.objectSelectionTool.OnRemovedSelectedObject += this.onRemovedSelectedObject;
			this.objectSelectionTool.OnRemoved += this.onObjectSelectionToolDisabled;
			this.objectSelectionTool.deselectOnRemove = false;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Destroy(this.indestructibleObjectMaterialInstance);
			this.changeObjects = false;
			this.objectSelectionTool.deselectAll();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.changeObjects = true;

			// Puts the marked objects back into the tool's selection, so that deselecting one
			// unmarks it.
			foreach (SerializedMonoBehaviour serializedObject in GameController.Instance.getSerializedObjects())
			{
				BuildableObject buildableObject = serializedObject as BuildableObject;
				if (buildableObject == null)
				{
					continue;
				}

				if (buildableObject.isMarkedIndestructible)
				{
					this.objectSelectionTool.addSelectedObject(buildableObject); 
				}
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			// While the game is quitting, the tool and the mouse-tool state are left as they are.
			if (GameController.Instance.isQuittingGame)
			{
				return;
			}
			
			// With changeObjects off, onRemovedSelectedObject only removes highlights and leaves
			// isMarkedIndestructible unchanged.
			this.changeObjects = false;
			this.objectSelectionTool.deselectAll();
			GameController.Instance.removeMouseTool(this.objectSelectionTool);
		}

		private bool isValidBuildableObject(SerializedMonoBehaviour selectedObject)
		{
			return selectedObject != default(SerializedMonoBehaviour) && selectedObject is BuildableObject;
		}

		private void onAddedSelectedObject(SerializedMonoBehaviour selectedObject)
		{
			if (!this.isValidBuildableObject(selectedObject))
				return;

			List<SerializedMonoBehaviour> objectsBelongingToThis = new List<SerializedMonoBehaviour>();
			// The mark and the highlight go to each object that retrieveObjectsBelongingToThis
			// collects for the selection.
			selectedObject.retrieveObjectsBelongingToThis(objectsBelongingToThis);

			foreach (SerializedMonoBehaviour updatedSelectedObject in objectsBelongingToThis)
			{
				Utility.attachMaterialManagerByObject(updatedSelectedObject, "IndestructibleObjectsSelectedObject", this.indestructibleObjectMaterialInstance, null, true);
				if (updatedSelectedObject is BuildableObject)
				{
					(updatedSelectedObject as BuildableObject).isMarkedIndestructible = true;
				}
			}
		}

		private void onRemovedSelectedObject(SerializedMonoBehaviour selectedObject)
		{
			if (selectedObject == null)
				return;

			List<SerializedMonoBehaviour> objectsBelongingToThis = new List<SerializedMonoBehaviour>();
			selectedObject.retrieveObjectsBelongingToThis(objectsBelongingToThis);

			foreach (SerializedMonoBehaviour updatedSelectedObject in objectsBelongingToThis)
			{
				Utility.destroyMaterialManagerByObject(updatedSelectedObject, "IndestructibleObjectsSelectedObject");
				// Highlights are always removed, but the flag is cleared only while changeObjects
				// is on, that is, during normal use of the tab.
				if (this.changeObjects && updatedSelectedObject is BuildableObject)
				{
					(updatedSelectedObject as BuildableObject).isMarkedIndestructible = false;
				}
			}
		}

		protected void Update()
		{
			if (GameController.Instance.isActiveMouseTool(this.objectSelectionTool))
			{
				// The tool is ticked only while it is the active mouse tool.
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

		/// <summary>
		/// If both toggles are on, individual selection wins. If neither is on, the tool is
		/// removed.
		/// </summary>
		private void changeSelectionTool()
		{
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

		/// <summary>
		/// Turning both toggles off when the tool goes away keeps the toggles in step with the
		/// tool.
		/// </summary>
		private void onObjectSelectionToolDisabled()
		{
			this.individualSelectionToggle.isOn = false;
			this.rectangleSelectionToggle.isOn = false;
		}

		public Material indestructibleObjectMaterial;

		public Toggle individualSelectionToggle;

		public Toggle rectangleSelectionToggle;

		private Material indestructibleObjectMaterialInstance;

		private ObjectSelectionTool objectSelectionTool = new ObjectSelectionTool();

		private bool changeObjects = true;
	}
}
