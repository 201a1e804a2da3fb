/*
 * Visibility grid entry that carries grid data, a voxelize instruction and a visual score.
 */
using UnityEngine;

public interface IVisibilityGridEntry
{
    VisibilityGridEntryData visibilityGridData { get; set; }

	VoxelizeInstruction getVoxelizeInstruction();
    VisualScoreInfo getVisualScore();
}
