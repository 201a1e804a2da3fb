/*
 * Highlights a rectangle of tiles and positions two length markers along its x and z edges. The
 * first call after clear fills the whole rectangle. Later calls add or remove only the strips
 * between the old and new edges, and chunks of 5 tiles keep each rebuild small. setRectangle only
 * updates the patch set, so the caller must still call render.
 */
using UnityEngine;

public class TerrainAreaHighlightRectangle : TerrainAreaHighlight {
  /// <summary>
  /// The -1 values are placeholders until the first fill. While cleared is true, the diff path is
  /// not used.
  /// </summary>
  private int startX = -1;
  private int startZ = -1;
  private int endX = -1;
  private int endZ = -1;

  private bool cleared = true;

  public LengthMarker lengthMarkerX;
  public LengthMarker lengthMarkerZ;

  private void Awake() {
    // Set in Awake, before any chunk exists, so every chunk and chunk ID uses size 5.
    chunkSize = 5;
  }

  public override void clear() {
    base.clear();
    cleared = true;
    lengthMarkerX.gameObject.SetActive(false);
    lengthMarkerZ.gameObject.SetActive(false);
  }

  public void setRectangle(int newStartX, int newStartZ, int newEndX, int newEndZ) {
    // The arguments are compared before clamping and sorting against the stored clamped and sorted
    // values.
    if (!cleared && newStartX == startX && newStartZ == startZ && newEndX == endX && newEndZ == endZ) {
      return;
    }
    GameController.Instance.park.clampToValidPosition(ref newStartX, ref newStartZ);
    GameController.Instance.park.clampToValidPosition(ref newEndX, ref newEndZ);

    // Sorting lets a drag in the negative direction produce the same rectangle as the reverse
    // drag.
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
    // The x marker sits at the lower of the two corner heights taken from the start and end
    // patches of the first row.
    float heightForX = Mathf.Min(landPatch.h[0], landPatch2.h[1]);

    lengthMarkerX.setLength(newStartX, newEndX);

    // Centres the marker on the inclusive span: x from 2 to 5 gives 2 + 4 / 2 = 4.
    lengthMarkerX.transform.position = new Vector3((newStartX + (newEndX - newStartX + 1) / 2f), heightForX,
      zForXUnderPreview);
    lengthMarkerX.gameObject.SetActive(true);

    //Z Part stuff 
    int xForZUnderPreview = newEndX;
    landPatch = GameController.Instance.park.getTerrain(xForZUnderPreview, newStartZ);
    landPatch2 = GameController.Instance.park.getTerrain(xForZUnderPreview, newEndZ);
    float heightForZ = Mathf.Min(landPatch.h[1], landPatch2.h[2]);

    lengthMarkerZ.setLength(newStartZ, newEndZ);

    // The z marker sits at endX + 1, the far edge of the last column.
    lengthMarkerZ.transform.position = new Vector3(xForZUnderPreview + 1,heightForZ,
      newStartZ + (newEndZ - newStartZ + 1) / 2f);
    lengthMarkerZ.gameObject.SetActive(true);
    if (cleared) {
      for (int x = newStartX; x <= newEndX; x++) {
        for (int z = newStartZ; z <= newEndZ; z++) {
          LandPatch lp = GameController.Instance.park.getTerrain(x, z);
          addLandPatch(lp);
        }
      }
      cleared = false;
    }
    else {
      // Left edge: if the new start is smaller, columns newStartX to startX - 1 are added across
      // the new z range. Otherwise columns startX to newStartX - 1 are removed across the old z
      // range. Example: startX 4 to newStartX 2 adds columns 2 and 3.
      bool left = newStartX < startX;
      for (int x = Mathf.Min(startX, newStartX); x < Mathf.Max(startX, newStartX); x++) {
        for (int z = left ? newStartZ : startZ; z <= (left ? newEndZ : endZ); z++) {
          LandPatch lp = GameController.Instance.park.getTerrain(x, z);
          if (lp == null) {
            continue;
          }
          if (left) {
            addLandPatch(lp);
          }
          else {
            removeLandPatch(lp);
          }
        }
      }
      // Right edge: columns strictly beyond the smaller end, up to the larger one, are added if
      // the rectangle grew and removed if it shrank.
      left = newEndX > endX;
      for (int x = Mathf.Min(endX, newEndX) + 1; x <= Mathf.Max(endX, newEndX); x++) {
        for (int z = left ? newStartZ : startZ; z <= (left ? newEndZ : endZ); z++) {
          LandPatch lp = GameController.Instance.park.getTerrain(x, z);
          if (lp == null) {
            continue;
          }
          if (left) {
            addLandPatch(lp);
          }
          else {
            removeLandPatch(lp);
          }
        }
      }
      // The z edges repeat the same rule. Corner tiles covered by both an x strip and a z strip
      // are handled twice, which the chunk's sets absorb.
      left = newStartZ < startZ;
      for (int z = Mathf.Min(startZ, newStartZ); z < Mathf.Max(startZ, newStartZ); z++) {
        for (int x = left ? newStartX : startX; x <= (left ? newEndX : endX); x++) {
          LandPatch lp = GameController.Instance.park.getTerrain(x, z);
          if (lp == null) {
            continue;
          }
          if (left) {
            addLandPatch(lp);
          }
          else {
            removeLandPatch(lp);
          }
        }
      }
      left = newEndZ > endZ;
      for (int z = Mathf.Min(endZ, newEndZ) + 1; z <= Mathf.Max(endZ, newEndZ); z++) {
        for (int x = left ? newStartX : startX; x <= (left ? newEndX : endX); x++) {
          LandPatch lp = GameController.Instance.park.getTerrain(x, z);
          if (lp == null) {
            continue;
          }
          if (left) {
            addLandPatch(lp);
          }
          else {
            removeLandPatch(lp);
          }
        }
      }
    }

    // Stores the clamped, sorted bounds for the next diff and the unchanged check.
    startX = newStartX;
    startZ = newStartZ;
    endX = newEndX;
    endZ = newEndZ;
  }
}
