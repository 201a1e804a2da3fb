/*
 * A connected block for transport-system track. It picks its tile model from its neighbours and
 * slope, adds end caps at dead ends and places support pillars below. Placing or removing a
 * non-preview piece asks ConnectivityMapper to remap connections. spawnDecorators rebuilds the
 * supports and then the tile, destroying the old ones first. Non-preview tiles are then registered
 * for mouse collisions and queued for runtime batching. animateSpawn raises the tile from half a
 * unit below, after a delay staggered by the piece's index in the placed run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TransportSystem : ConnectedBlock
{

    public CaldavoEvent spawnLastSound;

    private GameObject tile;
    private List<GameObject> endCaps;

    public override void Initialize()
    {
        base.Initialize();
        // Previews are skipped, so hovering the builder does not trigger connectivity remapping.
        if (!isPreview) ConnectivityMapper.Instance.triggerRemapping();
    }

    protected override void onKill()
    {
        base.onKill();
        if(!isPreview) ConnectivityMapper.Instance.triggerRemapping();
    }

    protected override bool canBeSplitByWalls()
    {
        return false;
    }

    protected override void spawnDecorators()
    {
        spawnPlatformAndSupports();
        spawnCorrectTile();
    }

    protected virtual void spawnCorrectTile()
    {
        // Each call rebuilds from scratch, so the old tile and any end caps are removed first; the
        // cap list itself is kept and reused.
        if (tile != null)
        {
            DestroyPart(tile);
            tile = null;
        }
        if (endCaps != null)
        {
            foreach (GameObject go in endCaps)
            {
                DestroyPart(go);
            }
            endCaps.Clear();
        }

        int bitmask = getTileMappingBitmask();

        GameObject tilePrefab;

        // Slopes over half a unit use the full ramp and smaller positive slopes use the half ramp,
        // so 0.25 picks tileRampHalf. Flat pieces use the connection bitmask.
        if (slopeHeight > 0.5f)
        {
            tilePrefab = AssetManager.Instance.transportSystemTileMapper.tileRamp;
        }
        else if (slopeHeight > 0f)
        {
            tilePrefab = AssetManager.Instance.transportSystemTileMapper.tileRampHalf;
        }
        else
        {
            tilePrefab = AssetManager.Instance.transportSystemTileMapper.getTileFor(bitmask);
        }

        tile = Instantiate(tilePrefab);

        tile.transform.parent = transform;
        tile.transform.localPosition = Vector3.zero;
        tile.SetLayerRecursively(gameObject.layer);

        // Ramps keep the prefab's own orientation. Flat tiles are turned to face the direction the
        // mapper returns for the bitmask.
        if (slopeHeight > 0f)
        {
            tile.transform.localRotation = Quaternion.identity;
        }
        else
        {
            tile.transform.forward = AssetManager.Instance.transportSystemTileMapper.getTileForwardFor(bitmask);
        }


        if (!isPreview)
        {
            // 3-way and corner tiles get no end caps.
            if (tilePrefab != AssetManager.Instance.transportSystemTileMapper.tile3WayGO && tilePrefab != AssetManager.Instance.transportSystemTileMapper.tileCornerGO)
            {
                for (int i = 0; i < 4; i++)
                {
                    // A cap goes on side i when the piece is isolated, or when side i is open and
                    // the opposite side is connected. A piece connected only on side 1 passes for
                    // i = 3, because (3 + 2) % 4 = 1, which caps its open end. A straight piece
                    // joined on both ends gets no caps.
                    if (bitmask == 0 || (!isConnectedOnSide(i) && isConnectedOnSide((i + 2) % 4))) {
                        GameObject endCap = Instantiate(AssetManager.Instance.transportSystemEndCapGO);
                        endCap.transform.parent = transform;
                        endCap.transform.forward = -getAttachmentForward(i);
                        endCap.transform.localPosition = getTopSideLocalPosition(0.5f, i);
                        // The cap is shifted half a unit along its own forward, which points
                        // against the side's attachment direction.
                        endCap.transform.position += endCap.transform.forward * 0.5f;

                        if (endCaps == null) endCaps = new List<GameObject>();
                        endCaps.Add(endCap);
                    }
                }
            }
            
            MouseCollisions.Instance.addColliders(this);
            RuntimeBatcher.Instance.addToBatchQueue(gameObject);
        }
    }

    protected override bool canConnectWith(Block toBlock, Vector3 forward)
    {
        // Only other transport pieces connect, and that includes the tile-less connector subclass.
        return toBlock is TransportSystem && base.canConnectWith(toBlock, forward);
    }

    protected override void spawnPlatformAndSupports()
    {
        if (supports != null)
        {
            foreach (Support support in supports)
            {
                DestroyPart(support.gameObject);
            }
            supports.Clear();
        }
        // Supports go only on tiles whose x and z have different parity, a checkerboard pattern:
        // (3, 0, 4) gets one and (2, 0, 4) does not.
        if (tilePosition.x % 2 == tilePosition.z % 2) return;

        LandPatch landPatch = gameController.park.getTerrain(centerPosition);

        if (landPatch == null) return;

        float blockBottomY = centerPosition.y + getLocalBottomSideY(Vector3.zero);
        float terrainBottomY = landPatch.getLowestHeight();

        // The pillar top sits 0.2 below the block's bottom side, and a pillar is spawned only when
        // the drop to the terrain exceeds 0.25.
        if (blockBottomY > terrainBottomY)
        {
            Vector3 supportTop = centerPosition;
            supportTop.y = getBottomSideY(supportTop) - 0.2f;
            Vector3 supportBottom = landPatch.getPoint(supportTop);

            if (supportTop.y - supportBottom.y > 0.25f)
            {
                if (supports == null) supports = new List<Support>();

                SupportPillar newObj = Instantiate(getSupportPrefab()).GetComponent<SupportPillar>();
                newObj.transform.parent = transform;
                newObj.transform.position = supportTop;
                newObj.transform.Translate(0, -0.04f, 0);
                newObj.setBottom(supportBottom);
                newObj.Initialize();
                supports.Add(newObj);
            }
        }
    }

    protected override GameObject getSupportPrefab()
    {
        return AssetManager.Instance.transportSystemTileMapper.supportPillarGO;
    }

    public override float getLocalBottomSideY(Vector3 atLocalPosition)
    {
        // Raises the bottom side by 0.2; the support placement measures against this raised value.
        return 0.2f + base.getLocalBottomSideY(atLocalPosition);
    }

    public override void animateSpawn(int i, int length)
    {
        StartCoroutine(spawnAnimation(i, length));
    }

    IEnumerator spawnAnimation(int i, int length)
    {
        yield return new WaitForEndOfFrame();
        // Each piece waits 0.02 seconds per index, so i = 5 waits 0.1 seconds.
        float delay = i * 0.02f;

        Vector3 tilePos = Vector3.zero;
        float tileTargetY = 0f;
        float tileStartY = 0f;

        Vector3 scale = Vector3.zero;

        if (tile != null)
        {
            tilePos = tile.transform.position;
            tileTargetY = tilePos.y;
            tilePos.y -= 0.5f;
            tileStartY = tilePos.y;

            // The tile stays hidden at zero scale and half a unit lower until its delay passes.
            tile.transform.localScale = scale;
            tile.transform.position = tilePos;
        }

        if (this.supports != null)
        {
            foreach (Support support in supports)
            {
                support.animateSpawn(delay);
            }
        }
        
        yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(delay));

        ShockwaveController.Instance.addShockwave(transform.position, 0.3f);
        GameObject plopParticles = Instantiate(AssetManager.Instance.plopParticlesGO);
        plopParticles.transform.position = transform.position;
        // The last piece of a multi-piece run plays spawnLastSound. Single pieces and all other
        // pieces play spawnSound.
        if (i == length - 1 && length > 1)
        {
            spawnLastSound.play2D(-1);
        }
        else
        {
            spawnSound.play2D(-1);
        }
        float t = 0;
        while (t < 1)
        {
            // Adding twice the unscaled frame time makes the rise last about half a second,
            // whatever the time scale.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 2);
            scale = Vector3.one;
            if (tile != null)
            {
                tilePos.y = Mathfx.Berp(tileStartY, tileTargetY, t);
                tile.transform.position = tilePos;
                tile.transform.localScale = scale;
            }
            yield return null;
        }
    }
}
