/*
 * Water placement tool built on the tabbed builder's ghost system. The ghost is clamped inside the
 * park on a quarter-unit height step and kept from clipping into terrain. Each build call unfloods
 * and then refloods from that point, and right-clicking water unfloods it. Every time the ghost
 * moves, the indicator is rebuilt as flat quads over the tiles that flooding would cover, reusing
 * a pooled list of plane markers. The height marker is detached from the indicator and the ghost
 * so it survives those rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Parkitect.UI
{
	public class WaterTools : TabbedBuilder
	{
		/// <summary>
		/// Pool of quads reused across indicator rebuilds. Between rebuilds they are unparented and
		/// inactive, and only Kill destroys them.
		/// </summary>
		private List<PlaneMarker> planeMarkers = new List<PlaneMarker>();

		protected override void Awake()
		{
			base.Awake();

			this.showPriceTag = false;
			this.maintainGhostHeight = false;
		}

		protected override void Update()
		{
			base.Update();
			if (!this.gameController.isActiveMouseTool(this))
			{
				return;
			}

			if (Input.GetMouseButtonDown(1))
			{
				Ray cameraRay = Camera.main.ScreenPointToRay(Input.mousePosition);

				RaycastHit hit;
				// Only colliders on the layer named Water count; the flooded area at the hit point
				// is removed.
				if (Physics.Raycast(cameraRay, out hit, float.PositiveInfinity, 1 << LayerMask.NameToLayer("Water")))
				{
					WaterFlooding.unflood(hit.point);
				}
			}
		}

		protected override void onGhostTargetPositionChanged()
		{
			base.onGhostTargetPositionChanged();
			// The indicator is rebuilt on every move because the flooded tiles depend on the ghost
			// position.
			this.destroyBuildIndicator();
			this.instantiateBuildIndicator();
		}

		public override void stopBuilding()
		{
			// no-op, water buildings never stop building
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.onlyBuildOne = false;
			this.moveGhostToPreviewPosition = false;

			// Runs on every enable, after the two flags above are set.
			this.Initialize();
		}

		protected override IEnumerable<BuildableObject> build(Vector3 position)
		{
			// This is an iterator, so the sound, unflood and flood happen only when the caller
			// enumerates the result, which holds a single null.
			SoundAssetManager.Instance.buildWater.play2D();

			//remove all flooded areas
			WaterFlooding.unflood(position);

			WaterFlooding.flood(position);

			yield return null;
		}

		protected override float getHeightChangeDelta()
		{
			// The same 0.25 step is used below to lift water that sits at the bottom of a sloped
			// patch.
			return 0.25f;
		}

		protected override Vector3 makeValidBuildPosition(Vector3 position)
		{
			//make sure terrain is within park territory and round to 0.25
			Vector3 newPos =
				this.gameController.park.clampToValidPosition(
					new Vector3(position.x, getRoundedHeight(position.y), position.z), 0);

			//do not allow building to clip into terrain
			LandPatch landPatch = this.gameController.park.getTerrain(newPos);

			// If the terrain under the point is more than 0.01 above the water, the point is
			// pushed 0.01 sideways, away from the patch centre. For example, a point at (3.2, 5.8)
			// with centre (3.5, 5.5) moves to about (3.193, 5.807). A point exactly at the centre
			// gets a zero offset and stays put.
			Vector3 positionOnPatch = landPatch.getPoint(newPos);
			if (positionOnPatch.y > newPos.y + 0.01f)
			{
				//we are clipping into terrain behind something, in this case move water away on the xz plane from terrain
				Vector3 patchCenterPosition = landPatch.BaseCenterPosition;
				Vector3 offset = patchCenterPosition - newPos;
				offset.y = 0;

				newPos -= offset.normalized * 0.01f;
			}
			else if (newPos.y <= landPatch.getLowestHeight() &&
			         (newPos.y + this.getHeightChangeDelta()) < landPatch.getHighestHeight())
			{
				// For example, on a patch from 1.0 to 1.5, water at 1.0 is raised to 1.25. Water
				// at 1.25 is not raised, since 1.5 is not below the highest height.
				newPos.y += this.getHeightChangeDelta();
			}

			return newPos;
		}

		protected override void instantiateBuildIndicator()
		{
			// Both indicators draw the same flood preview; canBuildAt always reports true.
			this.rebuildBuildMarker(this.ghostPos);
		}

		protected override void instantiateNoBuildIndicator()
		{
			this.rebuildBuildMarker(this.ghostPos);
		}

		protected override BuildableObject.CanBuild canBuildAt()
		{
			return new BuildableObject.CanBuild {result = true};
		}

		protected override Vector3 getAutoRotation()
		{
			return Vector3.zero;
		}

		protected override void Kill()
		{
			base.Kill();
			// Pooled markers are unparented, so they must be destroyed here or they would remain
			// in the scene.
			foreach (PlaneMarker marker in this.planeMarkers)
			{
				GameObject.Destroy(marker.gameObject);
			}

			this.planeMarkers.Clear();
		}

		protected override void destroyBuildIndicator()
		{
			// Markers are detached first so they stay in the pool whatever the base method does
			// with the indicator object.
			this.removePlaneMarkersFromBuildIndicator();
			base.destroyBuildIndicator();
		}

		private void removePlaneMarkersFromBuildIndicator()
		{
			foreach (PlaneMarker marker in this.planeMarkers)
			{
				marker.gameObject.transform.parent = null;
				marker.gameObject.SetActive(false);
			}
		}

		protected override void instantiateHeightMarker()
		{
			base.instantiateHeightMarker();

			// The marker is detached from the indicator, which is replaced on every rebuild, and
			// from the ghost, because rebuildBuildMarker positions it itself.
			if (this.builderHeightMarker != null)
			{
				//detach from build indicator (this parent would get destroyed)
				this.builderHeightMarker.transform.parent = null;

				//detach from ghost
				this.builderHeightMarker.attachedTo = null;

				// The marker always shows its height and draws no height line.
				this.builderHeightMarker.alwaysShowHeight = true;
				this.builderHeightMarker.showHeightLine = false;
			}
		}

		private void rebuildBuildMarker(Vector3 position)
		{
			// Counts only the quads actually used, so the pool grows to the largest number of
			// on-screen tiles seen.
			int marker = 0;

			LandPatchesList floodedTiles = WaterFlooding.getFloodedTiles(position);

			this.removePlaneMarkersFromBuildIndicator();

			// A fresh container is made on each rebuild, parented under the tool.
			this.buildIndicator = new GameObject("WaterBuildIndicator");
			this.buildIndicator.transform.parent = this.transform;
			foreach (LandPatch tile in floodedTiles.landPatches)
			{
				Vector3 screenPos =
					Camera.main.WorldToViewportPoint(new Vector3(tile.x + 0.5f, position.y, tile.z + 0.5f));

				// Tiles whose centre falls more than 20% outside the viewport on either axis are
				// skipped. For example, a viewport x of 1.3 is skipped and 1.1 is drawn.
				if (screenPos.x < -0.2f || screenPos.x > 1.2f || screenPos.y < -0.2f || screenPos.y > 1.2f)
				{
					//this tile is out of screen, don't display it for performance
					continue;
				}

				PlaneMarker plane;
				if (marker < this.planeMarkers.Count)
				{
					plane = this.planeMarkers[marker];
				}
				else
				{
					plane = new PlaneMarker(this.ghostMaterial);
					this.planeMarkers.Add(plane);
				}

				plane.gameObject.SetActive(true);
				// The quad covers the whole 1 by 1 tile at the water height.
				plane.vertices[0] = new Vector3(tile.x, position.y, tile.z);
				plane.vertices[1] = new Vector3(tile.x + 1, position.y, tile.z);
				plane.vertices[2] = new Vector3(tile.x + 1, position.y, tile.z + 1);
				plane.vertices[3] = new Vector3(tile.x, position.y, tile.z + 1);

				plane.mesh.vertices = plane.vertices;
				// Bounds must be recalculated after the vertices move, or culling would use the
				// old extent.
				plane.mesh.RecalculateBounds();
				plane.gameObject.transform.parent = this.buildIndicator.transform;
				// Sits 0.04 below the container's origin.
				plane.gameObject.transform.localPosition = new Vector3(0, -0.04f, 0);
				plane.gameObject.transform.localRotation = Quaternion.identity;

				marker++;
			}

			this.builderHeightMarker.transform.position = position;
			// Shown when any tile floods, including tiles skipped for being off screen.
			this.builderHeightMarker.gameObject.SetActive(floodedTiles.count > 0);
		}

		/// <summary>
		/// A unit quad at the origin whose vertices are overwritten for each tile it is reused for.
		/// </summary>
		private class PlaneMarker
		{
			public GameObject gameObject;
			public Vector3[] vertices;
			public Mesh mesh;

			public PlaneMarker(Material ghostMaterialInstance)
			{
				this.gameObject = new GameObject("PlaneMarker");
				this.gameObject.AddComponent<MeshRenderer>();

				MeshFilter meshFilter = this.gameObject.AddComponent<MeshFilter>();

				this.mesh = new Mesh();
				this.vertices = new[]
				{
					new Vector3(0, 0, 0),
					new Vector3(1, 0, 0),
					new Vector3(1, 0, 1),
					new Vector3(0, 0, 1)
				};
				Vector2[] uv = new[]
				{
					new Vector2(1, 1),
					new Vector2(1, 0),
					new Vector2(0, 1),
					new Vector2(0, 0)
				};

				// Both triangles wind clockwise seen from above, so the top face is the one Unity
				// renders.
				int[] tri = new[] {0, 3, 1, 1, 3, 2};

				this.mesh.vertices = this.vertices;
				this.mesh.uv = uv;
				this.mesh.triangles = tri;

				this.mesh.RecalculateNormals();

				meshFilter.mesh = mesh;

				this.gameObject.GetComponent<Renderer>().material = ghostMaterialInstance;
			}
		}
	}
}
