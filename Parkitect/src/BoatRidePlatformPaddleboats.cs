/*
 * A paddleboat station tile that places twelve candidate supports and none when there is no
 * terrain patch. It reports a fixed underside height of 0.06.
 */
using UnityEngine;

public class BoatRidePlatformPaddleboats : BoatRidePlatform
{
  protected override void instantiateSupports(LandPatch landPatch, int connectedSides)
  {
    if (landPatch == null)
      return;

    // Rows at 0.31 and 0.46 on each side, each at the centre and 0.47 ahead and behind, give six
    // per side; spawnSupport skips any pillar with 0.25 or less of clearance.
    spawnSupport(landPatch, transform.position + transform.right * 0.31f);
    spawnSupport(landPatch, transform.position + transform.right * 0.46f);
    spawnSupport(landPatch, transform.position + transform.right * 0.31f + transform.forward * 0.47f);
    spawnSupport(landPatch, transform.position + transform.right * 0.46f + transform.forward * 0.47f);
    spawnSupport(landPatch, transform.position + transform.right * 0.31f - transform.forward * 0.47f);
    spawnSupport(landPatch, transform.position + transform.right * 0.46f - transform.forward * 0.47f);
    spawnSupport(landPatch, transform.position - transform.right * 0.31f);
    spawnSupport(landPatch, transform.position - transform.right * 0.46f);
    spawnSupport(landPatch, transform.position - transform.right * 0.31f + transform.forward * 0.47f);
    spawnSupport(landPatch, transform.position - transform.right * 0.46f + transform.forward * 0.47f);
    spawnSupport(landPatch, transform.position - transform.right * 0.31f - transform.forward * 0.47f);
    spawnSupport(landPatch, transform.position - transform.right * 0.46f - transform.forward * 0.47f);
  }

  public override float getLocalBottomSideY(Vector3 atLocalPosition)
  {
    return 0.06f;
  }
}
