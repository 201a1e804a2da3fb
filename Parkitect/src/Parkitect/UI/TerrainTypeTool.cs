/*
 * Lets the player repaint terrain textures in one of two modes. In rectangle mode the player drags
 * out a box snapped to a half-unit grid. In free paint mode the cell under the cursor is painted
 * every frame while a button is held. Awake builds one toggle per terrain type, lists them by sort
 * order, and keeps the chosen index in a static field shared by all instances. Enabling the tool
 * spawns a hidden projector highlight and switches the grid projector on. Update raycasts against
 * terrain, tracks the drag start and current points, and applies the texture. Holding left Alt
 * swaps the mode that the rectangle toggle selects.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Parkitect.UI
{
	public class TerrainTypeTool : TabbedBuilderBase
	{
		public ToggleGroup terrainTypeToggleGroup;
		public Toggle rectanglePaintToggle;

		public RectTransform terrainTypeContentPanel;
		public TerrainTypeEntry terrainTypeEntryGO;

		/// <summary>
		/// Index into AssetManager.Instance.terrainTypes, used only to preselect a toggle when
		/// Awake runs; painting reads the active toggle instead.
		/// </summary>
		private static int selectedTerrain;

		/// <summary>
		/// Starts true, so rectangle mode is the default; Awake copies it onto the toggle.
		/// </summary>
		private static bool rectanglePaintEnabled = true;

		private Projector landSelectionHighlight;
		/// <summary>
		/// Last terrain point hit during a drag, offset by 0.0001 on x and z; it keeps its old
		/// value on frames where the ray misses.
		/// </summary>
		private Vector3 currentMouseWorldPosition;

		protected override void Awake()
		{
			base.Awake();

			int i = 0;

			List<TerrainTypeEntry> entries = new List<TerrainTypeEntry>();

			foreach (TerrainType tt in AssetManager.Instance.terrainTypes)
			{
				TerrainTypeEntry option = Instantiate(this.terrainTypeEntryGO);
				option.toggle.group = this.terrainTypeToggleGroup;
				// i follows the order of terrainTypes, so each entry's index still points at the
				// right asset after the list is sorted below.
				option.toggle.isOn = i == selectedTerrain;
				option.terrainType = i;
				// The listener captures a per-iteration copy; capturing i itself would leave every
				// listener seeing the final count.
				int index = i;

				option.toggle.onValueChanged.AddListener(delegate(bool selected)
				{
					if (selected)
					{
						selectedTerrain = index;
					}
				});

				entries.Add(option);

				i++;
			}

			// Only the display order changes; each entry keeps its original terrainTypes index in
			// terrainType.
			entries.Sort(delegate(TerrainTypeEntry x, TerrainTypeEntry y)
			{
				return AssetManager.Instance.terrainTypes[x.terrainType].sortOrder.CompareTo(AssetManager.Instance
					.terrainTypes[y.terrainType].sortOrder);
			});

			foreach (TerrainTypeEntry tte in entries)
			{
				// Parenting in sorted order fixes the sibling order in the panel; passing false
				// keeps the prefab's local layout.
				tte.transform.SetParent(this.terrainTypeContentPanel, false);
			}

			this.rectanglePaintToggle.isOn = TerrainTypeTool.rectanglePaintEnabled;
		}

		/// <summary>
		/// Turns on this controller mode.
		/// </summary>
		public override void onMouseToolEnable()
		{
			base.onMouseToolEnable();
			// Created disabled; drawSelectionHighlight enables it only while a drag is in
			// progress.
			this.landSelectionHighlight = Object.Instantiate(AssetManager.Instance.terrainHighlightProjectorGO);
			this.landSelectionHighlight.enabled = false;

			this.gameController.terrainGridBuilderProjector.setGridSubdivision(2f);
			this.gameController.terrainGridBuilderProjector.setCurrentlyEnabled(true);

			this.setGridProjectorTexture();
		}

		public void onRectanglePaintToggleChanged(bool enabled)
		{
			TerrainTypeTool.rectanglePaintEnabled = enabled;
			this.setGridProjectorTexture();
		}

		/// <summary>
		/// Free paint mode shows the triangle grid texture and rectangle mode shows the square one.
		/// </summary>
		private void setGridProjectorTexture()
		{
			if (this.isInTerrainPaintMode())
			{
				this.gameController.terrainGridBuilderProjector.setGridTexture(
					this.gameController.terrainGridBuilderProjector.gridTextureTriangles);
			}
			else
			{
				this.gameController.terrainGridBuilderProjector.setGridTexture(
					this.gameController.terrainGridBuilderProjector.gridTextureSquares);
			}
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		protected void Update()
		{
			if (!this.gameController.isActiveMouseTool(this))
			{
				return;
			}

			// Runs on both the press and the release frame, so the grid texture follows Alt. For
			// example, with the toggle on, pressing Alt enters paint mode, so the static flag
			// becomes false; releasing Alt sets it back to true.
			if (Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.LeftAlt))
			{
				onRectanglePaintToggleChanged(!isInTerrainPaintMode());
			}

			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
			{
				if (!UIUtility.isMouseOverUIElement())
				{
					BuilderMousePositionInfo hitInfo = this.getHitInfo();

					if (hitInfo.hitSomething)
					{
						// The nudge stops a click exactly on a grid line from giving an empty box.
						// Press and current both at x=2.0 would floor and ceil to 2.0 and cover no
						// cells; at 2.0001 they give 2.0 to 2.5.
						this.mouseDownWorldPosition = hitInfo.hitPosition +
						                              new Vector3(0.0001f, 0, 0.0001f);
						this.setMouseDown(true);
					}
				}
			}

			if (this.mouseDown)
			{
				BuilderMousePositionInfo hitInfo = this.getHitInfo();
				if (hitInfo.hitSomething)
				{
					this.currentMouseWorldPosition = hitInfo.hitPosition +
					                                 new Vector3(0.0001f, 0, 0.0001f);
				}

				//terrain paint mode is handled differently
				if (this.isInTerrainPaintMode())
				{
					// The release frame clears mouseDown but still paints once more below before
					// returning, so the highlight and the rectangle fill never run in paint mode.
					if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
					{
						if (!this.mouseDown)
						{
							return;
						}

						this.setMouseDown(false);
					}

					this.gameController.park.setTerrainTexture(this.currentMouseWorldPosition.x,
						this.currentMouseWorldPosition.z,
						this.terrainTypeToggleGroup.GetActive().GetComponent<TerrainTypeEntry>().terrainType);
					return;
				}
			}

			// Also runs when no drag is active, which hides the highlight.
			this.drawSelectionHighlight();

			if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
			{
				if (!this.mouseDown)
				{
					return;
				}

				this.setMouseDown(false);
				// The box is widened outward to half-unit lines. For example, a press at x=1.2 and
				// a current x of 2.7 give 1.0 to 3.0, so four columns at 1.0, 1.5, 2.0 and 2.5.
				float xStarting =
					MathUtility.floorToNearest(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x), 0.5f);
				float xEnding =
					MathUtility.ceilToNearest(Mathf.Max(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x),
						0.5f);
				float zStarting =
					MathUtility.floorToNearest(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z), 0.5f);
				float zEnding =
					MathUtility.ceilToNearest(Mathf.Max(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z),
						0.5f);

				int type = this.terrainTypeToggleGroup.GetActive().GetComponent<TerrainTypeEntry>().terrainType;
				for (float x = xStarting; x < xEnding; x += 0.5f)
				{
					for (float z = zStarting; z < zEnding; z += 0.5f)
					{
						// Adding 0.25 samples the centre of each half-unit cell rather than its
						// edge.
						this.gameController.park.setTerrainTextureSubRectangle(x + 0.25f, z + 0.25f, type);
					}
				}
			}
		}

		/// <summary>
		/// Alt inverts the toggle: toggle on with Alt held gives paint mode, and toggle off without
		/// Alt gives paint mode too.
		/// </summary>
		private bool isInTerrainPaintMode()
		{
			return this.rectanglePaintToggle.isOn == Input.GetKey(KeyCode.LeftAlt);
		}

		/// <summary>
		/// Starts the terraform sound when a drag begins and stops it when the drag ends.
		/// </summary>
		protected override void onMouseDownChanged()
		{
			base.onMouseDownChanged();
			if (this.mouseDown)
			{
				SoundAssetManager.Instance.buildTerraform.play2D();
			}
			else
			{
				SoundAssetManager.Instance.buildTerraform.stop(-1f);
			}
		}

		/// <summary>
		/// Called when this controller mode is disabled.
		/// </summary>
		public override void onMouseToolDisable()
		{
			base.onMouseToolDisable();
			// When the game is quitting, the highlight and grid cleanup is skipped.
			if (this.gameController.isQuittingGame)
			{
				return;
			}

			Destroy(this.landSelectionHighlight.gameObject);

			this.gameController.terrainGridBuilderProjector.setCurrentlyEnabled(false);
			this.gameController.terrainGridBuilderProjector.setGridTexture(this.gameController.terrainGridBuilderProjector
				.gridTextureSquares);
		}

		/// <summary>
		/// Hits only the terrain layer; on a miss, hitSomething keeps its default false and callers
		/// keep their previous positions.
		/// </summary>
		private BuilderMousePositionInfo getHitInfo()
		{
			BuilderMousePositionInfo hitInfo = new BuilderMousePositionInfo();

			Ray cameraRay = Camera.main.ScreenPointToRay(Input.mousePosition);

			RaycastHit hit;
			if (Physics.Raycast(cameraRay, out hit, float.PositiveInfinity, LayerMasks.TERRAIN))
			{
				hitInfo.hitPosition = hit.point;
				hitInfo.hitSomething = true;
				hitInfo.hitObject = hit.collider.gameObject;
				hitInfo.hitLayerMask = 1 << hit.collider.gameObject.layer;
			}

			return hitInfo;
		}

		/// <summary>
		/// The projector is centred over the box at height 90. orthographicSize is half the z
		/// extent, and the aspect ratio is width over depth. For example, a box from 1 to 3 on x
		/// and 0 to 1 on z gives centre (2, 90, 0.5), size 0.5 and aspect 2.
		/// </summary>
		private void drawSelectionHighlight()
		{
			if (this.mouseDown)
			{
				float xStarting =
					MathUtility.floorToNearest(Mathf.Min(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x),
						0.5f);
				float xEnding =
					MathUtility.ceilToNearest(Mathf.Max(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x),
						0.5f);
				float zStarting =
					MathUtility.floorToNearest(Mathf.Min(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z),
						0.5f);
				float zEnding =
					MathUtility.ceilToNearest(Mathf.Max(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z),
						0.5f);

				this.landSelectionHighlight.transform.position =
					new Vector3(xStarting + ((xEnding - xStarting) / 2f), 90f, zStarting + ((zEnding - zStarting) / 2f));
				this.landSelectionHighlight.orthographicSize =
					((zEnding - zStarting) / 2f);
				this.landSelectionHighlight.aspectRatio = (xEnding - xStarting) / 2f /
				                                          this.landSelectionHighlight.orthographicSize;

				this.landSelectionHighlight.enabled = true;
			}
			else
			{
				this.landSelectionHighlight.enabled = false;
			}
		}
	}
}
