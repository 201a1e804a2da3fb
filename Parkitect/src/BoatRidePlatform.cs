/*
 * A boat ride station tile that adds handrails and pillar supports to the base platform. Every
 * decorator pass destroys the old handrails and rebuilds them: a side rail goes on each side whose
 * neighbouring block is not an entrance, exit or platform, and, when an end-rail prefab is set,
 * end rails go at the front and back where the same test passes. Subclasses call spawnSupport to
 * drop pillars from the underside to the terrain.
 */
using System.Collections.Generic;
using UnityEngine;

[DontSerialize]
public class BoatRidePlatform : AttractionPlatform
{
  public GameObject supportPillarGO;
  public GameObject handrailGO;
  public GameObject handrailEndGO;
  public float handrailOffset = 0.5f;
  public float handrailEndOffset = 0.5f;
  public float handrailEndOffsetSide = 0.25f;

  /// <summary>
  /// Kept so the next decorator pass can destroy the rails it placed before.
  /// </summary>
  protected List<GameObject> handrails = new List<GameObject>();



  protected override void spawnDecorators()
  {
    base.spawnDecorators();

    spawnHandrails();
  }

  private void spawnHandrails()
  {
    foreach (var handrail in handrails)
    {
      DestroyPart(handrail);
    }
    handrails.Clear();

    spawnHandrail(transform.right);
    spawnHandrail(-transform.right);
  }

  /// <summary>
  /// A pillar is added only where the underside sits more than 0.25 above the terrain; an underside
  /// at 1.0 over ground at 0.5 gets one. The supports list is created on first need.
  /// </summary>
  protected void spawnSupport(LandPatch landPatch, Vector3 position)
  {
    position.y = getBottomSideY(position);
    var landPatchY = landPatch.getPoint(position);

    if (position.y - landPatchY.y > 0.25f)
    {
      if (supports == null)
      {
        supports = new List<Support>();
      }

      var support = Instantiate(getSupportPrefab()).GetComponent<SupportPillar>();
      support.transform.parent = transform;
      support.transform.position = position;
      support.setBottom(landPatchY);
      support.Initialize();

      if (isPreview)
      {
        // Preview pillars take the platform's layer so they are shown the same way as the preview.
        support.gameObject.SetLayerRecursively(this.gameObject.layer);
      }

      supports.Add(support);
    }
  }

  protected override GameObject getSupportPrefab()
  {
    return supportPillarGO;
  }

  /// <summary>
  /// Called once for each side. The end-rail checks run in both calls, offset toward that side, so
  /// each open end gets a pair of end pieces.
  /// </summary>
  private void spawnHandrail(Vector3 direction)
  {
    var neighbor = blockData.getBlock(transform.position + direction);
    if (neighbor == null || (!(neighbor is Entrance) && !(neighbor is Exit) && !(neighbor is AttractionPlatform)))
    {
      var handrail = Instantiate(handrailGO);
      handrail.transform.parent = transform;
      handrail.transform.position = transform.position + direction * handrailOffset + Vector3.up * getLocalTopSideY(Vector3.zero);
      // Side rails face inward, against the side they stand on.
      handrail.transform.forward = -direction;
      handrails.Add(handrail);
    }

    if (handrailEndGO != null)
    {
      neighbor = blockData.getBlock(transform.position + transform.forward);
      if (neighbor == null || (!(neighbor is Entrance) && !(neighbor is Exit) && !(neighbor is AttractionPlatform)))
      {
        var handrail = Instantiate(handrailEndGO);
        handrail.transform.parent = transform;
        handrail.transform.position = transform.position + direction * handrailEndOffsetSide + transform.forward * handrailEndOffset + Vector3.up * getLocalTopSideY(Vector3.zero);
        handrail.transform.forward = -transform.forward;
        handrails.Add(handrail);
      }

      neighbor = blockData.getBlock(transform.position - transform.forward);
      if (neighbor == null || (!(neighbor is Entrance) && !(neighbor is Exit) && !(neighbor is AttractionPlatform)))
      {
        var handrail = Instantiate(handrailEndGO);
        handrail.transform.parent = transform;
        handrail.transform.position = transform.position + direction * handrailEndOffsetSide - transform.forward * handrailEndOffset + Vector3.up * getLocalTopSideY(Vector3.zero);
        handrail.transform.forward = transform.forward;
        handrails.Add(handrail);
      }
    }
  }
}
