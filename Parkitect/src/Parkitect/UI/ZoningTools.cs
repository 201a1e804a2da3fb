/*
 * Tool for painting zones onto whole terrain tiles. A left drag assigns a rectangle of tiles to a
 * zone, and a right drag clears the zone from those tiles. Enabling the tool spawns a zones drawer
 * and a rectangle decal and builds the zone list, rebuilding it whenever the park adds or removes
 * a zone. On release, a left drag uses the zone of the tile under the drag start or creates one
 * with a unique name and random colour. A new zone is registered with the park only after its
 * tiles have been set.
 */
using System.Linq;
using UnityEngine;

namespace Parkitect.UI
{
	public class ZoningTools : TabbedBuilderBase
	{
		public Material zoneTileMaterial;
		public Transform zoneListContent;

		private TerrainAreaHighlightRectangleDecal landSelectionHighlight;
		private ZonesDrawer zonesDrawer;
		private Vector3 currentMouseWorldPosition;

		public override GameController.GameFeature getDisallowedFeatures()
		{
			// Picking, delete and drag delete are blocked while this tool is active.
			return GameController.GameFeature.Picking | GameController.GameFeature.Delete |
			       GameController.GameFeature.DragDelete;
		}

		/// <summary>
		/// Turns on this controller mode.
		/// </summary>
		public override void onMouseToolEnable()
		{
			base.onMouseToolEnable();

			this.zonesDrawer =
				Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.zonesDrawerGO);

			this.updateZonesList();

			// Paired with the removal in onMouseToolDisable, so each enable must be matched by a
			// disable.
			this.gameController.park.OnZoneAddedOrRemoved += this.updateZonesList;

			this.landSelectionHighlight =
				Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightRectangleDecalGO);
		}

		protected void Update()
		{
			if (!this.gameController.isActiveMouseTool(this))
			{
				return;
			}

			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
			{
				if (!UIUtility.isMouseOverUIElement())
				{
					BuilderMousePositionInfo hitInfo = this.getHitInfo();

					if (hitInfo.hitSomething)
					{
						// Nudged by 0.0001 on x and z, the same as the current position below.
						this.mouseDownWorldPosition = hitInfo.hitPosition +
						                              new Vector3(0.0001f, 0, 0.0001f);
						this.setMouseDown(true);

						// The button pressed only picks the start sound; whether tiles are added
						// or cleared is decided by the button released.
						var addZone = Input.GetMouseButtonDown(0);
						if (addZone)
						{
							SoundAssetManager.Instance.addZoneStart.play2D();
						}
						else
						{
							SoundAssetManager.Instance.removeZoneStart.play2D();
						}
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
			}

			this.drawSelectionHighlight();

			if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
			{
				if (!mouseDown)
				{
					return;
				}

				this.setMouseDown(false);

				bool addZone = Input.GetMouseButtonUp(0);

				// Both ends are floored and the loops below are inclusive, so every tile the drag
				// touched is included. For example, a drag from x 2.3 to 4.9 covers tiles 2, 3 and
				// 4.
				int xStarting =
					Mathf.FloorToInt(Mathf.Min(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x));
				int xEnding =
					Mathf.FloorToInt(Mathf.Max(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x));
				int zStarting =
					Mathf.FloorToInt(Mathf.Min(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z));
				int zEnding =
					Mathf.FloorToInt(Mathf.Max(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z));

				//we either create a new zone or use and modify an existing one (depending on what we clicked at)

				LandPatch patch = GameController.Instance.park.getTerrain(
					Mathf.FloorToInt(this.mouseDownWorldPosition.x),
					Mathf.FloorToInt(this.mouseDownWorldPosition.z));

				// Taken from the tile under the drag start; stays null when that tile doesn't
				// exist or has no zone.
				Zone zone = null;
				if (patch != null)
				{
					zone = patch.Zone;
				}

				bool newlyCreated = false;
				// A zone is created only when adding and the start tile has none; removing never
				// creates one.
				if (zone == null && addZone)
				{
					zone = new Zone();
					zone.Color = Utility.RandomSaturatedColor();

					int i = 1;

					// Tries "Zone #1", "Zone #2" and so on until no existing zone has the name.
					// For example, with #1 and #3 taken it picks #2.
					do
					{
						zone.Name = I18N.GetString("Zone #{0}", i++);
					} while (GameController.Instance.park.getZones().Any(z => z.Name == zone.Name));

					newlyCreated = true;
				}

				//modify the zones of the patches
				for (int x = xStarting; x <= xEnding; x++)
				{
					for (int z = zStarting; z <= zEnding; z++)
					{
						LandPatch currentPatch = GameController.Instance.park.getTerrain(x, z);
						if (currentPatch == null)
						{
							//this landpatch does not exist, we are out of land
							continue;
						}

						if (addZone)
						{
							// Overwrites whatever zone the tile had, including zones other than
							// the start tile's.
							currentPatch.Zone = zone;
						}
						else
						{
							currentPatch.Zone = null;
						}
					}
				}

				if (addZone)
				{
					SoundAssetManager.Instance.addZoneEnd.play2D();
				}
				else
				{
					SoundAssetManager.Instance.removeZoneEnd.play2D();
				}

				// Only a new zone is passed to addZone; a change to an existing zone is shown by
				// redrawing the zones drawer directly.
				if (newlyCreated)
				{
					GameController.Instance.park.addZone(zone);
				}
				else
				{
					zonesDrawer.drawZones();
				}
			}
		}

		/// <summary>
		/// Called when this controller mode is disabled.
		/// </summary>
		public override void onMouseToolDisable()
		{
			base.onMouseToolDisable();
			// While the game is quitting, cleanup and unsubscribing are skipped.
			if (GameController.Instance.isQuittingGame)
			{
				return;
			}

			Destroy(this.landSelectionHighlight.gameObject);
			Destroy(this.zonesDrawer.gameObject);

			this.gameController.park.OnZoneAddedOrRemoved -= this.updateZonesList;
		}

		/// <summary>
		/// Raycasts only against the terrain layer; on a miss, hitSomething stays false and the
		/// previous positions are kept.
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

		private void drawSelectionHighlight()
		{
			if (this.mouseDown)
			{
				int xStarting =
					Mathf.FloorToInt(Mathf.Min(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x));
				int xEnding =
					Mathf.FloorToInt(Mathf.Max(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x));
				int zStarting =
					Mathf.FloorToInt(Mathf.Min(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z));
				int zEnding =
					Mathf.FloorToInt(Mathf.Max(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z));

				// Passes inclusive tile corners, matching the tiles that the release will change.
				this.landSelectionHighlight.setRectangle(xStarting, zStarting, xEnding, zEnding);
			}
			else
			{
				this.landSelectionHighlight.clear();
			}
		}

		/// <summary>
		/// Clears and rebuilds the list with one row per zone; Unity's Destroy takes effect after
		/// the current frame, so the rows can be destroyed while their parent's children are being
		/// iterated.
		/// </summary>
		private void updateZonesList()
		{
			foreach (Transform child in this.zoneListContent)
			{
				Destroy(child.gameObject);
			}

			foreach (Zone zone in GameController.Instance.park.getZones())
			{
				ZoneEntry entry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.zoneEntryGO);
				entry.setZone(zone);
				// Passing false keeps the prefab's local layout inside the list.
				entry.transform.SetParent(this.zoneListContent, false);
			}
		}
	}
}
