/*
 * An entrance with one path tile on each side of the border, no platform tiles, and a voxelization
 * flagged as transparent.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParkEntranceBuildingSmall : ParkEntranceBuilding
{
    protected override IEnumerable<Vector3> getInsideParkPathOffets()
    {
        yield return towardsPark * 0.5f;
    }

    protected override IEnumerable<Vector3> getOutsideParkPathOffets()
    {
        yield return -towardsPark * 0.5f;
    }

    protected override void spawnPlatformTiles()
    {
    }

    public override VoxelizeInstruction getVoxelizeInstruction()
    {
        var instruction = base.getVoxelizeInstruction();
        // Keeps the base instruction but replaces its flags with TRANSPARENT.
        instruction.flags = VisibilityGridObjectTypeFlag.TRANSPARENT;
        return instruction;
    }
}
