using UnityEngine;

/// <summary>
/// The baked mesh animations of one kind of person (PersonLODManager picks one by what the person does and carries)
/// and the materials to draw them with.
/// </summary>
public class MeshAnimationCollection : ScriptableObject
{
    /// <summary>
    /// The collection keeps two materials, one used when the meshes are drawn singly and one for
    /// instanced drawing.
    /// </summary>
    public Material material;

    public Material materialInstanced;

    /// <summary>
    /// Each pose has plain and hand variants. Only standing and walking have a tool variant, and
    /// only walking has a crate variant, so not every pose and carry combination exists here.
    /// </summary>
    public MeshAnimation standingAnimationMeshes;

    public MeshAnimation standingBothHandsAnimationMeshes;

    public MeshAnimation standingRightHandAnimationMeshes;

    public MeshAnimation standingLeftHandAnimationMeshes;

    public MeshAnimation standingToolAnimationMeshes;

    public MeshAnimation sittingAnimationMeshes;

    public MeshAnimation sittingBothHandsAnimationMeshes;

    public MeshAnimation sittingRightHandAnimationMeshes;

    public MeshAnimation sittingLeftHandAnimationMeshes;

    public MeshAnimation walkingAnimationMeshes;

    public MeshAnimation walkingBothHandsAnimationMeshes;

    public MeshAnimation walkingRightHandAnimationMeshes;

    public MeshAnimation walkingLeftHandAnimationMeshes;

    public MeshAnimation walkingToolAnimationMeshes;

    public MeshAnimation walkingCrateAnimationMeshes;

    public MeshAnimation walkingTiredAnimationMeshes;

    public MeshAnimation walkingTiredBothHandsAnimationMeshes;

    public MeshAnimation walkingTiredRightHandAnimationMeshes;

    public MeshAnimation walkingTiredLeftHandAnimationMeshes;

    public MeshAnimation walkingTiredToolAnimationMeshes;
}
