/*
 * Snaps fence pieces to tile edges. The build position becomes the middle of the side of the tile
 * under the cursor that lies nearest to it, at a rounded height. Preview and build use that same
 * position, and the automatic rotation points from the edge back into the tile. Manual rotation is
 * turned off, because the edge alone decides which way a piece faces.
 */
using UnityEngine;

/// <summary>
/// Builds fences: each piece snaps to the nearest edge of the tile below the mouse and faces into that tile.
/// </summary>
public class FenceBuilder : DecoBuilder
{
    private static Vector3 getTileCenter(Vector3 position)
    {
        return new Vector3(Mathf.Floor(position.x) + 0.5f, position.y, Mathf.Floor(position.z) + 0.5f);
    }

    private static int getClosestSide(Vector3 position)
    {
        // Of the four attachment directions, the one with the largest dot product with the offset
        // from the tile centre wins, so the side the cursor leans towards is chosen.
        Vector3 offset = position - getTileCenter(position);
        int closestSide = 0;
        float closestDot = float.MinValue;
        for (int side = 0; side < 4; side++)
        {
            float dot = Vector3.Dot(offset, Block.attachmentDirections[side]);
            if (dot > closestDot)
            {
                closestDot = dot;
                closestSide = side;
            }
        }

        return closestSide;
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        position.y = getRoundedHeight(position.y);
        return getTileCenter(position) + Block.attachmentDirections[getClosestSide(position)] * 0.5f;
    }

    protected override Vector3 makeValidPreviewPosition(Vector3 position)
    {
        return makeValidBuildPosition(position);
    }

    protected override Vector3 getAutoRotation()
    {
        return -Block.attachmentDirections[getClosestSide(ghostPos)];
    }

    protected override bool canManuallyRotate()
    {
        return false;
    }
}
