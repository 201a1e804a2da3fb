/*
 * Highlights every land patch whose ownership is SUPPORT_RIGHTS by scanning the whole park grid
 * and rebuilding the chunked highlight mesh from the base class.
 */
using UnityEngine;

public class SupportRightsLandHighlight : TerrainAreaHighlight {
  public Material materialInstance;

  private void Start() {
    updateRendering();
    // The material is assigned after the first pass, so it also reaches the chunks that pass
    // created with no material set.
    setMaterial(materialInstance);
  }

  public void updateRendering() {
    // Clearing first means patches that lost support rights drop out when render rebuilds the
    // chunks.
    clear();

    for (int i = 0; i < GameController.Instance.park.xSize; i++) {
      for (int j = 0; j < GameController.Instance.park.zSize; j++) {
        LandPatch lp = GameController.Instance.park.getTerrain(i, j);
        if (lp == null) {
          continue;
        }
        if (lp.Ownership == LandPatch.OwnershipState.SUPPORT_RIGHTS) {
          addLandPatch(lp);
        }
      }
    }

    render();
  }
}
