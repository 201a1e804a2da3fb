using UnityEngine;

/// <summary>
/// Projects the tile grid onto the whole terrain while something is being built.
/// </summary>
public class TerrainGridProjector : MonoBehaviour
{
    private Projector projector;

    private void Awake()
    {
        projector = GetComponent<Projector>();
        if (projector == null)
        {
            projector = gameObject.AddComponent<Projector>();
        }

        // Starts hidden; the grid only shows after setCurrentlyEnabled(true).
        setCurrentlyEnabled(false);
    }

    public void setCurrentlyEnabled(bool enabled)
    {
        if (enabled)
        {
            // Refitted on every enable, so the projector follows the park's current size.
            coverPark();
        }

        projector.enabled = enabled;
    }

    // looks straight down on the middle of the park and covers all of it
    private void coverPark()
    {
        Park park = GameController.Instance.park;
        if (park == null)
        {
            return;
        }

        transform.position = new Vector3(park.xSize / 2f, park.ySize, park.zSize / 2f);
        transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
        projector.orthographicSize = Mathf.Max(park.xSize, park.zSize) / 2f;
        // A zSize of 0 falls back to a square aspect instead of dividing by zero.
        projector.aspectRatio = park.zSize > 0 ? (float)park.xSize / park.zSize : 1f;
        // Placed at height ySize, so the clip range reaches down to y = -1.
        projector.farClipPlane = park.ySize + 1;
    }
}
