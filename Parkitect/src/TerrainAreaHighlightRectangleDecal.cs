/*
 * Shows a rectangle of tiles with the same pair of length markers, but draws the area with one
 * projected decal scaled to the rectangle instead of a per-tile mesh. There is no change check, so
 * each setRectangle call recomputes everything, and clear hides the decal and both markers.
 */
using LlockhamIndustries.Decals;
using UnityEngine;

public class TerrainAreaHighlightRectangleDecal : MonoBehaviour {
  private int startX = -1;
  private int startZ = -1;
  private int endX = -1;
  private int endZ = -1;
  
  public LengthMarker lengthMarkerX;
  public LengthMarker lengthMarkerZ;

  private ProjectionRenderer projectionRenderer;

  private void Awake() {
    projectionRenderer = GetComponentInChildren<ProjectionRenderer>();
  }

  public void clear() {
    projectionRenderer.enabled = false; 
    lengthMarkerX.gameObject.SetActive(false);
    lengthMarkerZ.gameObject.SetActive(false);
  }

  public void setRectangle(int newStartX, int newStartZ, int newEndX, int newEndZ) {
    GameController.Instance.park.clampToValidPosition(ref newStartX, ref newStartZ);
    GameController.Instance.park.clampToValidPosition(ref newEndX, ref newEndZ);

    // Sorting the corners lets a drag in the negative direction give the same result as the
    // reverse drag.
    if (newStartX > newEndX) {
      int tmp = newStartX;
      newStartX = newEndX;
      newEndX = tmp;
    }
    if (newStartZ > newEndZ) {
      int tmp = newStartZ;
      newStartZ = newEndZ;
      newEndZ = tmp;
    }

    //X part stuff
    int zForXUnderPreview = newStartZ;
    LandPatch landPatch = GameController.Instance.park.getTerrain(newStartX, zForXUnderPreview);
    LandPatch landPatch2 = GameController.Instance.park.getTerrain(newEndX, zForXUnderPreview);
    // The x marker sits at the lower of the two corner heights from the start and end patches of
    // the first row.
    float heightForX = Mathf.Min(landPatch.h[0], landPatch2.h[1]);

    lengthMarkerX.setLength(newStartX, newEndX);

    lengthMarkerX.transform.position = new Vector3((newStartX + (newEndX - newStartX + 1) / 2f), heightForX,
      zForXUnderPreview);
    lengthMarkerX.gameObject.SetActive(true);

    //Z Part stuff 
    int xForZUnderPreview = newEndX;
    landPatch = GameController.Instance.park.getTerrain(xForZUnderPreview, newStartZ);
    landPatch2 = GameController.Instance.park.getTerrain(xForZUnderPreview, newEndZ);
    float heightForZ = Mathf.Min(landPatch.h[1], landPatch2.h[2]);

    lengthMarkerZ.setLength(newStartZ, newEndZ);

    lengthMarkerZ.transform.position = new Vector3(xForZUnderPreview + 1,heightForZ,
      newStartZ + (newEndZ - newStartZ + 1) / 2f);
    lengthMarkerZ.gameObject.SetActive(true);

    // Inclusive tile counts: x from 2 to 5 gives xSize 4.
    int xSize = newEndX - newStartX + 1;
    int zSize = newEndZ - newStartZ + 1;
    
    projectionRenderer.enabled = true;
    // The decal's x and y scale are the rectangle's size in tiles. Its z scale is fixed at 30.
    projectionRenderer.transform.localScale = new Vector3(xSize, zSize, 30);
    // Centres the decal on the rectangle, for example 2 + 4 / 2 = 4, with y at half of the 30 z
    // scale.
    projectionRenderer.transform.position = new Vector3(
      newStartX + xSize / 2f,
      projectionRenderer.transform.localScale.z / 2, 
      newStartZ + zSize / 2f
    );
  }
}
