/*
 * Surface geometry queries: flatness, slope and position for each side, points and corners.
 */
using UnityEngine;

public interface ISurface
{
	bool isSideSloped(int side);

	bool isFlat();

	Vector3 getSideCenterPosition(int side);

	Vector3 getSideSlopePosition(int side, Vector3 worldPosition);

	Vector3 getPoint(Vector3 worldPosition);

	Vector3 getCornerPoint(int cornerIndex);
}
