/*
 * A bumper-boat station tile that places four supports, at 0.43 to each side and 0.25 ahead of and
 * behind the centre, and places none when there is no terrain patch. It reports a fixed underside
 * height of 0.14.
 */
using UnityEngine;

public class BoatRidePlatformBumperBoats : BoatRidePlatform
{
  protected override void instantiateSupports(LandPatch landPatch, int connectedSides)
  {
    if (landPatch == null)
      return;

    spawnSupport(landPatch, transform.position + transform.right * 0.43f + transform.forward * 0.25f);
    spawnSupport(landPatch, transform.position + transform.right * 0.43f - transform.forward * 0.25f);
    spawnSupport(landPatch, transform.position - transform.right * 0.43f + transform.forward * 0.25f);
    spawnSupport(landPatch, transform.position - transform.right * 0.43f - transform.forward * 0.25f);
  }

  public override float getLocalBottomSideY(Vector3 atLocalPosition)
  {
    return 0.14f;
  }
}
