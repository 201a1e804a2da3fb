/*
 * Plays the landing of a vomit decal, then hands it to the path under it. eventStart launches the
 * Flow coroutine. Flow snaps the decal onto the block's top surface, waits, grows and fades it in,
 * and finally adds it to the path's trash or kills it.
 */
using System.Collections;
using LlockhamIndustries.Decals;
using UnityEngine;

public class Vomit : Trash
{
    public const float radius = .15f;

    public override void eventStart()
    {
        base.eventStart();

        StartCoroutine(Flow());
    }

    private IEnumerator Flow()
    {
        Block block = gameController.park.blockData.getBlock(transform.position);
        // With no block under the spawn point there is nothing to land on.
        if (block == null)
        {
            Kill();
            yield break;
        }

        Vector3 position = transform.position;
        position.y = block.getTopSideY(transform.position);
        transform.forward = block.getNormal();
        if (block.isFlat())
        {
            // Flat blocks push the decal forward by 0.8 of its half depth, while sloped blocks
            // pull it back by 0.75. With a z scale of 1, that is +0.4 or −0.375 units.
            position += transform.forward * transform.localScale.z / 2f * .8f;
        }
        else
        {
            position -= transform.forward * transform.localScale.z / 2f * .75f;
        }

        transform.position = position;

        Vector3 targetScale = transform.localScale;

        Vector3 scale = Vector3.zero;
        // Only x and y start at zero; z, the axis aligned to the block normal, keeps its full
        // size.
        scale.z = targetScale.z;
        float rotSpeed = Random.Range(-10f, 10f);
        transform.localScale = scale;

        var startTime = Time.time;

        // delay until "vomit is passed out"
        while( Time.time < startTime + 0.9f )
        {
            yield return null;
        }

        ProjectionRenderer renderer = GetComponent<ProjectionRenderer>();
        Color               color    = Color.white;
        color.a = 0f;

        float t = 0f;
        while (t < 1)
        {
            // t gains 5 per second, so it reaches 1 after about 0.2 seconds. At t = 1 the lerps
            // land exactly on the full scale and full alpha.
            t =  Mathf.Clamp01( t+ Time.deltaTime * 5 );

            scale   = Vector3.Lerp(scale, targetScale, t);
            color.a = Mathf.Lerp(color.a, 1, t);
            renderer.SetColor(0, color);
            renderer.UpdateProperties();

            transform.localScale = scale;
            transform.Rotate(0, 0, rotSpeed * Time.deltaTime);
            yield return null;
        }

        if ( isValidLandingBlock( block ) )
        {
            ( block as Path ).addTrash(this);
        }
        else
        {
            Kill();
        }
    }

    protected override Vector3 getAnimateHideTargetScale()
    {
        Vector3 targetScale = Vector3.zero;
        targetScale.z = transform.localScale.z;
        return targetScale;
    }
}
