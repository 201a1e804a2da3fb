using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A support under a tracked ride's track, placed by a SupportLocation: it knows where it attaches to the track
/// (origin), which way it goes down (direction), the track's frame there (left, tangent, normal, inverted) and the
/// track's shape, and builds its parts into its instance object. Meshes it generates are freed with it.
/// </summary>
public class SupportTrackedRide : SupportPillar
{
    public Material material;

    [NonSerialized]
    public Vector3 direction = Vector3.down;

    [NonSerialized]
    public Vector3 left;

    [NonSerialized]
    public Vector3 tangent;

    [NonSerialized]
    public Vector3 normal;

    // 1 for tracks whose riders are above the track, -1 for inverted (hanging) ones
    [NonSerialized]
    public int inverted = 1;

    [NonSerialized]
    public Track4 track;

    [NonSerialized]
    public TrackShape trackShape = TrackShape.STRAIGHT;

    /// <summary>
    /// Subclasses add every mesh they create here. Meshes made in code are not destroyed with their
    /// GameObject, so they are freed here on rebuild and destroy.
    /// </summary>
    protected List<Mesh> generatedMeshes = new List<Mesh>();

    protected override void createInstanceObject()
    {
        // The previous build's meshes are freed before the base creates the new instance object.
        destroyGeneratedMeshes();
        base.createInstanceObject();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        destroyGeneratedMeshes();
    }

    private void destroyGeneratedMeshes()
    {
        foreach (Mesh mesh in generatedMeshes)
        {
            // Skips entries already destroyed elsewhere.
            if (mesh != null)
            {
                UnityEngine.Object.Destroy(mesh);
            }
        }

        generatedMeshes.Clear();
    }
}
