/*
 * Terrain sculpting tool with two modes chosen by toolType: 0 raises or lowers terrain by vertical
 * mouse drags, and 1 flattens a dragged rectangle to the height of the clicked corner. Update
 * turns the click into a tile and its nearest corner and checks that the tile is valid and that
 * the park can afford one corner, then passes control to changeHeight or flatten. Both report how
 * many corners changed to calculateCosts, which charges 0.15 per corner. Tool type, size and
 * smoothing live in static fields, so they carry over between instances and are pushed back into
 * the UI in Start.
 */
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class Terraformer : TabbedBuilderBase
	{
		public GameObject cursorMarkerGO;
		public TextMeshProUGUI toolSizeText;

		public Slider sizeSlider;
		public Toggle smoothenToggle;

		public Toggle[] toolTypeToggles;

		private GameObject[] cursorMarkers;

		private int mouseDownTileX;
		private int mouseDownTileZ;
		/// <summary>
		/// Corner index inside a tile: 0 = low x and low z, 1 = high x and low z, 2 = high x and
		/// high z, 3 = low x and high z, as assigned in Update.
		/// </summary>
		private int mouseDownClosestCorner;
		
		/// <summary>
		/// Static so the chosen settings survive the window being closed and reopened.
		/// </summary>
		private static bool smoothen = true;
		private static int toolType;
		private static int size = 1;

		private TerrainAreaHighlightRectangle landSelectionHighlight;

		/// <summary>
		/// Height of one drag step; changeHalfSlopes switches it between one and two terrain steps.
		/// </summary>
		private float slopeHeight = LandPatch.TERRAIN_STEP_HEIGHT;

		private Vector3 currentMouseWorldPosition;
		private Vector3 lastDragScreenPosition;

		/// <summary>
		/// Indexed by corner number; turns a downward-facing cursor marker to point at that corner.
		/// </summary>
		private Quaternion[] rotations = new Quaternion[] {
			Quaternion.LookRotation(Vector3.down, Vector3.left),
			Quaternion.LookRotation(Vector3.down, Vector3.back),
			Quaternion.LookRotation(Vector3.down, Vector3.right),
			Quaternion.LookRotation(Vector3.down, Vector3.forward)
		};

		public override void onMouseToolEnable()
		{
			base.onMouseToolEnable();

			// Four markers: one per corner of the area, or only marker 0 in single-corner mode.
			cursorMarkers = new GameObject[4];
			for (var i = 0; i < 4; i++)
				cursorMarkers[i] = Instantiate(cursorMarkerGO);

			landSelectionHighlight = Instantiate(AssetManager.Instance.terrainAreaHighlightRectangleGO);
			landSelectionHighlight.setMaterial(ghostMaterial);
		}

		protected override void Start()
		{
			// toolType indexes the toggles directly, so it must stay within toolTypeToggles.
			toolTypeToggles[toolType].isOn = true;
			smoothenToggle.isOn = smoothen;
			sizeSlider.value = size;
		}

		public override void onMouseToolDisable()
		{
			base.onMouseToolDisable();

			// During shutdown the markers and highlight are left to be cleaned up with the scene.
			if (GameController.Instance.isQuittingGame)
				return;

			foreach (var cursorMarker in cursorMarkers)
			{
				Destroy(cursorMarker);
			}

			Destroy(landSelectionHighlight.gameObject);
		}

		public void onChangeToolSize(float newSize)
		{
			// Truncated to an int; size 0 means single-corner mode and is shown as "-".
			size = (int)newSize;
			if(size < 1)
				toolSizeText.text = "-";
			else
				toolSizeText.text = size + "x" + size;
			
			showHideMarkers();
		}

		public void setToolType(int newToolType)
		{
			toolType = newToolType;
			// The size slider only matters for height changing, so it is hidden in flatten mode.
			sizeSlider.gameObject.SetActive(toolType == 0);
			showHideMarkers();
		}

		public void changeSmoothen(bool enabled)
		{
			smoothen = enabled;
		}

		public void changeHalfSlopes(bool enabled)
		{
			// Enabled gives steps of one terrain step, disabled gives steps of two.
			if (enabled)
				slopeHeight = LandPatch.TERRAIN_STEP_HEIGHT;
			else
				slopeHeight = LandPatch.TERRAIN_STEP_HEIGHT * 2;
		}

		private void showHideMarkers()
		{
			if (toolType == 0)
			{
				cursorMarkers[0].SetActive(true);
				
				// Size 0 edits one corner, so only marker 0, aimed at that corner, stays visible.
				if (size < 1)
				{
					cursorMarkers[1].SetActive(false);
					cursorMarkers[2].SetActive(false);
					cursorMarkers[3].SetActive(false);
				}
				else
				{
					cursorMarkers[1].SetActive(true);
					cursorMarkers[2].SetActive(true);
					cursorMarkers[3].SetActive(true);
				}
			}
			else
			{
				cursorMarkers[0].SetActive(false);
				cursorMarkers[1].SetActive(false);
				cursorMarkers[2].SetActive(false);
				cursorMarkers[3].SetActive(false);
			}
		}

		protected void Update()
		{
			if (!gameController.isActiveMouseTool(this))
				return;

			if (Input.GetMouseButtonDown(0) && !UIUtility.isMouseOverUIElement())
			{
				var hitInfo = getHitInfo();

				if (hitInfo.hitSomething)
				{
					// when you are on the edge of a tile you want to include the next one
					// (but i don't like how this breaks the ability to deselect tiles you just selected).
					setMouseDownWorldPosition(hitInfo.hitPosition + new Vector3(0.0001f, 0, 0.0001f));
					lastDragScreenPosition = Input.mousePosition;
					
					// The tile has already been clamped by setMouseDownWorldPosition; if it is
					// still not valid, the press starts nothing.
					if (!gameController.park.isValidPosition(mouseDownTileX, mouseDownTileZ))
					{
						setMouseDown(false);
						return;
					}
					
					// 0.15 is the price of one corner, the least an edit can cost.
					if (!gameController.park.parkInfo.mayDoPurchase(0.15f))
					{
						ErrorMessageController.showErrorMessage(GlobalStrings.NOT_ENOUGH_MONEY);
						setMouseDown(false);
						return;
					}

					setMouseDown(true);
				}
				else
				{
					setMouseDown(false);
				}
			}

			// Recomputed every frame. When not dragging, changeHeight keeps mouseDownWorldPosition
			// on the hovered point, so the marker follows the cursor. Example: a point 0.3 into
			// the tile along x and 0.8 along z gives corner 3.
			mouseDownClosestCorner = 0;

			var xPatchRelativePos = mouseDownWorldPosition.x - mouseDownTileX;
			var zPatchRelativePos = mouseDownWorldPosition.z - mouseDownTileZ;

			if (xPatchRelativePos < 0.5f)
			{
				if (zPatchRelativePos < 0.5f)
					mouseDownClosestCorner = 0;
				else
					mouseDownClosestCorner = 3;
			}
			else
			{
				if (zPatchRelativePos < 0.5f)
					mouseDownClosestCorner = 1;
				else
					mouseDownClosestCorner = 2;
			}

			// Money is rechecked every dragging frame, so a drag stops once funds fall below one
			// corner's cost.
			if (mouseDown && !gameController.park.parkInfo.mayDoPurchase(0.15f))
			{
				ErrorMessageController.showErrorMessage(GlobalStrings.NOT_ENOUGH_MONEY);
				setMouseDown(false);
				return;
			}

			if (toolType == 0)
				changeHeight();
			else if (toolType == 1)
				flatten();

			// Done after the mode handlers so flatten still sees mouseDown on the release frame
			// and applies its change.
			if (Input.GetMouseButtonUp(0))
				setMouseDown(false);
		}
		
		private BuilderMousePositionInfo getHitInfo()
		{
			var mouseInfo = new BuilderMousePositionInfo();

			var mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hitInfo;
			if (Physics.Raycast(mouseRay, out hitInfo, float.PositiveInfinity, 1 << LayerMasks.ID_TERRAIN))
			{
				mouseInfo.hitPosition = hitInfo.point;
				mouseInfo.hitSomething = true;
				mouseInfo.hitObject = hitInfo.collider.gameObject;
				mouseInfo.hitLayerMask = 1 << hitInfo.collider.gameObject.layer;
			}

			return mouseInfo;
		}
		
		protected override void onMouseDownChanged()
		{
			base.onMouseDownChanged();

			if (mouseDown)
			{
				var landPatch = gameController.park.getTerrain(mouseDownTileX, mouseDownTileZ);

				// Only a warning; the drag still starts on land the park does not own.
				if (!landPatch.BelongsToPark && !gameController.isInScenarioEditor)
					ErrorMessageController.showErrorMessage(I18N.GetString("The park does not own terraforming rights for this location."));
			}
			else
			{
				landSelectionHighlight.clear();
				landSelectionHighlight.render();

				// Each release plays the closing terraform sound.
				ScriptableSingleton<SoundAssetManager>.Instance.buildTerraformLast.play2D();
			}
		}

		private void changeHeight()
		{
			if (mouseDown)
			{
				// use original tile position as center
				// --> this can be inaccurate but it feels better for the user since the tile doesn't "jump around"
				
				var landPatchScreenPos = Camera.main.WorldToScreenPoint(mouseDownWorldPosition);
				// Screen-space length of one slope step at the clicked point, used as how far the
				// mouse must move vertically to apply one step.
				var heightChangeDistance = Vector3.Distance(Camera.main.WorldToScreenPoint(mouseDownWorldPosition + Vector3.up * slopeHeight), landPatchScreenPos);
				// we want to maintain a minimum amount of heightDifference (otherwise the user might not be able to escape a zero-heightDifference zone)
				if (heightChangeDistance < 10f)
				{
					// With a tiny projected step, the last drag point becomes the reference
					// instead, so every further 10 pixels applies one more step.
					landPatchScreenPos = lastDragScreenPosition;
					heightChangeDistance = 10f;
				}
				
				if (Mathf.Abs(Input.mousePosition.y - landPatchScreenPos.y) < heightChangeDistance)
					return;
				
				// The reference moves to the new mouse point, so one frame applies at most one
				// step.
				lastDragScreenPosition = Input.mousePosition;
				
				ScriptableSingleton<SoundAssetManager>.Instance.buildTerraform.play2D();

				float dir = 0;
				if (Input.mousePosition.y > landPatchScreenPos.y)
					dir = slopeHeight;
				else
					dir = -slopeHeight;

				var changedCorners = 0;

				// Single-corner mode edits only the corner closest to the click; smoothing lets
				// neighbouring corners follow.
				if (size == 0)
				{
					var landPatch = gameController.park.getTerrain(mouseDownTileX, mouseDownTileZ);
					if (smoothen)
						changedCorners += LandPatch.smoothChangeHeight(gameController.park, landPatch, mouseDownClosestCorner, dir);
					else
						changedCorners += landPatch.changeHeight(mouseDownClosestCorner, dir);

					// Keeps the reference point at the corner's new height, so the next step is
					// measured from where the terrain now is.
					mouseDownWorldPosition.y = landPatch.h[mouseDownClosestCorner];
				}
				else
				{
					// The area's min and max heights decide which corners move, so uneven ground
					// is levelled before the whole area rises or sinks.
					var lowestAreaHeight = float.MaxValue;
					var highestAreaHeight = float.MinValue;

					// The area reaches size tiles toward +x and +z from the clicked tile, cut off
					// at the park edge.
					for (var x = mouseDownTileX;
					     x < Mathf.Clamp(mouseDownTileX + size, 0, gameController.park.xSize);
					     x++)
					for (var z = mouseDownTileZ;
					     z < Mathf.Clamp(mouseDownTileZ + size, 0, gameController.park.zSize);
					     z++)
					{
						var landPatch = gameController.park.getTerrain(x, z);
						
						lowestAreaHeight = Mathf.Min(lowestAreaHeight, landPatch.getLowestHeight());
						highestAreaHeight = Mathf.Max(highestAreaHeight, landPatch.getHighestHeight());
					}

					for (var x = mouseDownTileX;
					     x < Mathf.Clamp(mouseDownTileX + size, 0, gameController.park.xSize);
					     x++)
					for (var z = mouseDownTileZ;
					     z < Mathf.Clamp(mouseDownTileZ + size, 0, gameController.park.zSize);
					     z++)
					{
						var landPatch = gameController.park.getTerrain(x, z);

						// Without smoothing the min and max stay fixed for the whole pass.
						if (!smoothen)
						{
							if (shouldChangeCornerHeight(landPatch, 0, dir, lowestAreaHeight, highestAreaHeight))
								changedCorners += landPatch.changeHeight(0, dir);
							if (shouldChangeCornerHeight(landPatch, 1, dir, lowestAreaHeight, highestAreaHeight))
								changedCorners += landPatch.changeHeight(1, dir);
							if (shouldChangeCornerHeight(landPatch, 2, dir, lowestAreaHeight, highestAreaHeight))
								changedCorners += landPatch.changeHeight(2, dir);
							if (shouldChangeCornerHeight(landPatch, 3, dir, lowestAreaHeight, highestAreaHeight))
								changedCorners += landPatch.changeHeight(3, dir);
						}
						else
						{
							if (shouldChangeCornerHeight(landPatch, 0, dir, lowestAreaHeight, highestAreaHeight))
								changedCorners += LandPatch.smoothChangeHeight(gameController.park, landPatch, 0, dir);

							// With smoothing the range is widened after each corner, so corners
							// checked later are compared against heights already changed in this
							// pass.
							lowestAreaHeight = Mathf.Min(lowestAreaHeight, landPatch.h[0]);
							highestAreaHeight = Mathf.Max(highestAreaHeight, landPatch.h[0]);
							
							if (shouldChangeCornerHeight(landPatch, 1, dir, lowestAreaHeight, highestAreaHeight))
								changedCorners += LandPatch.smoothChangeHeight(gameController.park, landPatch, 1, dir);

							lowestAreaHeight = Mathf.Min(lowestAreaHeight, landPatch.h[1]);
							highestAreaHeight = Mathf.Max(highestAreaHeight, landPatch.h[1]);
							
							if (shouldChangeCornerHeight(landPatch, 2, dir, lowestAreaHeight, highestAreaHeight))
								changedCorners += LandPatch.smoothChangeHeight(gameController.park, landPatch, 2, dir);

							lowestAreaHeight = Mathf.Min(lowestAreaHeight, landPatch.h[2]);
							highestAreaHeight = Mathf.Max(highestAreaHeight, landPatch.h[2]);
							
							if (shouldChangeCornerHeight(landPatch, 3, dir, lowestAreaHeight, highestAreaHeight))
								changedCorners += LandPatch.smoothChangeHeight(gameController.park, landPatch, 3, dir);
						}
					}

					// Moves the reference up or down by one step, so the next step is measured
					// from the new surface.
					mouseDownWorldPosition += Vector3.up * dir;
				}

				calculateCosts(changedCorners);
			}
			else
			{
				// When not dragging, the anchor keeps following the hovered terrain point.
				var mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hitInfo;
				if (Physics.Raycast(mouseRay, out hitInfo, float.PositiveInfinity, 1 << LayerMasks.ID_TERRAIN))
				{
					setMouseDownWorldPosition(hitInfo.point + new Vector3(0.0001f, 0, 0.0001f));
				}
			}

			var posX = mouseDownTileX + 0.5f;
			var posZ = mouseDownTileZ + 0.5f;

			// Markers sit above the four corner tiles of the size × size area; with size 3 they
			// are at offsets 0 and 2 on each axis.
			if (size >= 1)
			{
				cursorMarkers[0].transform.position = new Vector3(posX, 30, posZ);
				cursorMarkers[0].transform.rotation = rotations[0];
				cursorMarkers[1].transform.position = new Vector3(posX + (size - 1), 30, posZ);
				cursorMarkers[1].transform.rotation = rotations[1];
				cursorMarkers[2].transform.position = new Vector3(posX + (size - 1), 30, posZ + (size - 1));
				cursorMarkers[2].transform.rotation = rotations[2];
				cursorMarkers[3].transform.position = new Vector3(posX, 30, posZ + (size - 1));
				cursorMarkers[3].transform.rotation = rotations[3];
			}
			else
			{
				cursorMarkers[0].transform.position = new Vector3(posX, 30, posZ);
				cursorMarkers[0].transform.rotation = rotations[mouseDownClosestCorner];
			}
		}

		private void setMouseDownWorldPosition(Vector3 mouseDownWorldPosition)
		{
			this.mouseDownWorldPosition = mouseDownWorldPosition;
			mouseDownTileX = Mathf.FloorToInt(mouseDownWorldPosition.x);
			mouseDownTileZ = Mathf.FloorToInt(mouseDownWorldPosition.z);
			
			// Clamping keeps the anchor tile inside the park even when the hit lies outside it.
			gameController.park.clampToValidPosition(ref mouseDownTileX, ref mouseDownTileZ);
		}

		private bool shouldChangeCornerHeight(LandPatch landPatch, int corner, float dir, float lowestAreaHeight, float highestAreaHeight)
		{
			// A flat area moves all its corners; otherwise raising moves only the lowest corners
			// and lowering only the highest. Heights 1 and 2 raised: only corners at 1 move.
			if (lowestAreaHeight == highestAreaHeight)
				return true;
			
			if (dir > 0)
				return landPatch.h[corner] <= lowestAreaHeight;
			else
				return landPatch.h[corner] >= highestAreaHeight;
		}

		private void flatten()
		{
			if (!mouseDown)
				return;

			var hitInfo = getHitInfo();
			if (hitInfo.hitSomething)
				currentMouseWorldPosition = hitInfo.hitPosition + new Vector3(0.0001f, 0, 0.0001f);

			var startingLandPatch = gameController.park.getTerrain(mouseDownTileX, mouseDownTileZ);
			// The target height is fixed at the clicked corner for the whole drag.
			var destHeight = startingLandPatch.h[mouseDownClosestCorner];

			var curMouseTileX = Mathf.FloorToInt(currentMouseWorldPosition.x);
			var curMouseTileZ = Mathf.FloorToInt(currentMouseWorldPosition.z);
			
			// Clamped the same way as the anchor, so the rectangle stays inside the park.
			gameController.park.clampToValidPosition(ref curMouseTileX, ref curMouseTileZ);

			var x1 = Mathf.Min(mouseDownTileX, curMouseTileX);
			var x2 = Mathf.Max(mouseDownTileX, curMouseTileX);

			var z1 = Mathf.Min(mouseDownTileZ, curMouseTileZ);
			var z2 = Mathf.Max(mouseDownTileZ, curMouseTileZ);

			// The rectangle follows the drag, but terrain only changes on release.
			landSelectionHighlight.setRectangle(x1, z1, x2, z2);

			if (Input.GetMouseButtonUp(0))
			{
				var changedCorners = 0;

				var prevHeights = new float[4];

				for (var x = x1; x <= x2; x++)
				for (var z = z1; z <= z2; z++)
				{
					var landPatch = gameController.park.getTerrain(x, z);

					for (var c = 0; c < 4; c++)
					{
						prevHeights[c] = landPatch.h[c];
					}
					
					bool hasChanges = true;
					// Each pass moves every corner at most one slope step toward destHeight;
					// passes repeat until no corner moves. A corner 2.5 steps below moves one
					// step, one step, then half a step.
					while (hasChanges)
					{
						for (var c = 0; c < 4; c++)
						{
							var heightDifference = destHeight - landPatch.h[c];
							var dir = Mathf.Sign(heightDifference) * slopeHeight;
							// Capping the step at the remaining difference stops at destHeight
							// instead of going past it.
							dir = Mathf.Sign(dir) * Mathf.Min(Mathf.Abs(heightDifference), slopeHeight);

							if (smoothen)
								changedCorners += LandPatch.smoothChangeHeight(gameController.park, landPatch, c, dir);
							else
								changedCorners += landPatch.changeHeight(c, dir);
						}

						hasChanges = false;
						for (var c = 0; c < 4; c++)
						{
							if (landPatch.h[c] != prevHeights[c])
								hasChanges = true;
							
							prevHeights[c] = landPatch.h[c];
						}
					}
				}
					

				landSelectionHighlight.clear();
				calculateCosts(changedCorners);
			}
			
			landSelectionHighlight.render();
		}
		
		private void calculateCosts(int changedCorners)
		{
			// 0.15 per changed corner; eight corners cost 1.2.
			var price = changedCorners * 0.15f;

			// A drag that changed nothing charges nothing and shows no label.
			if (price != 0)
			{
				gameController.park.parkInfo.moneyTransaction(-price, MonthlyTransactions.Transaction.CONSTRUCTION);

				var moneyLabel = Instantiate(UIAssetManager.Instance.moneyLabelGO);
				moneyLabel.screenPosition = Input.mousePosition;
				moneyLabel.useWorldPosition = false;
				moneyLabel.setMoney(-price);
				moneyLabel.floatAwaySlow();
			}
		}
	}
}
