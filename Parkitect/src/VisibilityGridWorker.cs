/*
 * Visibility grid data: per-object entries with a handle, status, cell array and type flags, and
 * voxelization requests that pair an object with its world matrix and optional precalculated
 * cells.
 */
using System;
using UnityEngine;

public struct VisibilityGridEntryData
{
	public uint handle;

	public VisibilityGridStatus status;

	public VisibilityGridCell[] cells;

	public VisibilityGridObjectTypeFlag flags;
}

[Flags]
public enum VisibilityGridObjectTypeFlag : byte
{
	TRANSPARENT = 0x0,
	OPAQUE = 0x1,
	SOLID = 0x2,
	/// <summary>
	/// Equals OPAQUE | SOLID; TRANSPARENT is zero, which means neither bit is set.
	/// </summary>
	SOLID_OPAQUE = 0x3
}

public enum VisibilityGridStatus
{
	NONE,
	UPDATING,
	UP_TO_DATE,
	REMOVING
}

public struct VoxelizeInstruction
{
	public SerializedMonoBehaviour obj;

	public Matrix4x4 localToWorldMatrix;

	public VisibilityGridObjectTypeFlag flags;

	public VisibilityGridCell[] precalculated;
}
