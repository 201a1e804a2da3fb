using UnityEngine;

/// <summary>
/// A jumping fountain tile: four nozzles in the corners (0-3 as the corners of a tile) shoot jets of water at each
/// other. The JumpingFountainScheduler plays patterns over all fountains that can be seen.
/// </summary>
public class JumpingFountain : Deco
{
    public ParticleSystem[] nozzleJets = new ParticleSystem[4];
    public CaldavoEvent jetSound;

    private static readonly Vector3[] cornerOffsets =
    {
        new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, -0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(-0.5f, 0, 0.5f)
    };

    /// <summary>
    /// Set only for placed fountains, so onKill removes from the scheduler only what Initialize
    /// added.
    /// </summary>
    private bool isScheduled;

    public TileVector3 tilePosition
    {
        get
        {
            // x and z are floored to the tile the fountain stands on; y goes through roundToTileY.
            return new TileVector3(Mathf.FloorToInt(transform.position.x), MathUtility.roundToTileY(transform.position.y),
                Mathf.FloorToInt(transform.position.z));
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        // Previews are never scheduled, so they never shoot jets.
        if (!isPreview)
        {
            JumpingFountainScheduler.Instance.addFountain(this);
            isScheduled = true;
        }
    }

    protected override void onKill()
    {
        base.onKill();

        if (isScheduled)
        {
            isScheduled = false;
            JumpingFountainScheduler.Instance.removeFountain(this);
        }
    }

    /// <summary>
    /// Whether the fountain is in view of the main camera.
    /// </summary>
    public bool isVisible()
    {
        Camera camera = Camera.main;
        if (camera == null || !gameObject.activeInHierarchy)
        {
            return false;
        }

        Vector3 viewportPosition = camera.WorldToViewportPoint(transform.position);
        // The fountain must be in front of the camera and within a 10% margin around the screen,
        // so jets that start just off screen still play.
        return viewportPosition.z > 0 && viewportPosition.x >= -0.1f && viewportPosition.x <= 1.1f &&
               viewportPosition.y >= -0.1f && viewportPosition.y <= 1.1f;
    }

    /// <summary>
    /// Shoots a jet from the nozzle in corner from to the nozzle in corner to.
    /// </summary>
    public void play(int from, int to)
    {
        // A from index out of range, or a missing nozzle, is ignored. to is taken modulo 4, so 5
        // aims at corner 1.
        if (from < 0 || from >= nozzleJets.Length || nozzleJets[from] == null)
        {
            return;
        }

        Vector3 center = new Vector3(tilePosition.x + 0.5f, transform.position.y, tilePosition.z + 0.5f);
        Vector3 target = center + cornerOffsets[to % 4];
        ParticleSystem jet = nozzleJets[from];
        Vector3 direction = target - jet.transform.position;
        // Flattened, so that only the horizontal direction counts before the tilt.
        direction.y = 0;

        // an arc: aim half way up
        jet.transform.rotation = Quaternion.LookRotation(direction.normalized + Vector3.up);
        jet.Play();

        if (jetSound != null && !jetSound.isUnset())
        {
            jetSound.playFlat(transform);
        }
    }
}
