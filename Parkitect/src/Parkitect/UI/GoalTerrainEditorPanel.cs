/*
 * Lets a goal's terrain area be edited on the map. While editing is on, a terrain selection tool
 * adds or removes rectangles from the collection, and a visualization draws the collection in its
 * colour. setEditing creates both objects and destroys them when editing ends. Editing also ends
 * when the panel is disabled or when the tool reports that it was disabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class GoalTerrainEditorPanel : UIEntry<IEditable>
	{
		protected void OnDisable()
		{
			this.setEditing(false);
		}

		public override void setObject(IEditable listObject)
		{
			base.setObject(listObject);
			this.terrain = listObject as IEditableTerrain;
		}
		
		public void setEditing(bool editing)
		{
			// A call with the current state returns at once, so a toggle change handler that calls
			// back in here stops immediately.
			if (this.__editing == editing)
			{
				return;
			}
			
			this.__editing = editing;
			
			if (this.toggle.isOn != editing)
			{
				this.toggle.isOn = editing;
			}
			
			if (editing)
			{
				this.terrainSelectionTool = UnityEngine.Object.Instantiate<TerrainSelectionTool>(this.terrainSelectionToolGO);
				this.terrainSelectionTool.interactable = true;
				this.terrainSelectionTool.OnSelected += this.onTerrainSelected;
				this.terrainSelectionTool.OnDisabled += this.onSelectorDisabled;

				this.terrainCollectionVisualization = UnityEngine.Object.Instantiate<TerrainCollectionVisualization>(this.terrainCollectionVisualizationGO);
				this.terrainCollectionVisualization.setCollection(this.terrain.terrain, this.terrain.color);
			}
			else
			{
				this.terrainSelectionTool.OnSelected -= this.onTerrainSelected;
				GameObject.Destroy(this.terrainSelectionTool.gameObject);
				this.terrainSelectionTool = null;

				GameObject.Destroy(this.terrainCollectionVisualization.gameObject);
				this.terrainCollectionVisualization = null;
			}
		}

		private void onSelectorDisabled()
		{
			this.setEditing(false);
		}

		private void onTerrainSelected(int mouseButton, int fromX, int toX, int fromZ, int toZ)
		{
			// Button 0 adds the rectangle, subject to the park's ownership-change check. Button 1
			// removes it, and any other button does nothing.
			if (mouseButton == 0)
			{
				this.terrain.terrain.add(fromX, toX, fromZ, toZ, new TerrainCollection.TerrainAddValidator(GameController.Instance.park.canChangeOwnershipPatch));
			}
			else if (mouseButton == 1)
			{
				this.terrain.terrain.remove(fromX, toX, fromZ, toZ);
			}
		}

		public Toggle toggle;

		public TerrainSelectionTool terrainSelectionToolGO;

		public TerrainCollectionVisualization terrainCollectionVisualizationGO;

		/// <summary>
		/// True exactly while the selection tool and the visualization exist.
		/// </summary>
		private bool __editing;

		private TerrainSelectionTool terrainSelectionTool;

		private TerrainCollectionVisualization terrainCollectionVisualization;

		private IEditableTerrain terrain;
	}
}
