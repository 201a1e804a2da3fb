using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places the spots where guests and staff come into the map (Spawn), in the scenario editor. A spawn sits in the
/// middle of a path tile, at the path's height.
/// </summary>
public class SpawnBuilder : Builder
{
    public Spawn spawnGO;

    protected override void Awake()
    {
        base.Awake();

        if (spawnGO != null)
        {
            setBuiltObject(spawnGO);
        }
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        // Snaps to the centre of an existing block. Otherwise it snaps to the tile centre, e.g. x
        // 3.7, z -1.2 becomes 3.5, -1.5, with the height rounded to a tile step.
        Block block = gameController.park.blockData.getBlock(position);
        if (block != null)
        {
            return block.centerPosition;
        }

        return new Vector3(Mathf.Floor(position.x) + 0.5f, MathUtility.roundToTileY(position.y), Mathf.Floor(position.z) + 0.5f);
    }

    protected override float getHeightChangeDelta()
    {
        // The builder cannot raise or lower spawns.
        return 0;
    }

    protected override Vector3 getAutoRotation()
    {
        return Vector3.zero;
    }

    protected override void instantiateBuildIndicator()
    {
    }

    protected override void instantiateNoBuildIndicator()
    {
    }

    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        Spawn spawn = Instantiate(builtObjectGO) as Spawn;
        spawn.transform.position = position;
        spawn.transform.forward = forward;
        // Initialize runs only after position and facing are set.
        spawn.Initialize();

        yield return spawn;
    }
}
