using System;
using UnityEngine;

/// <summary>
/// An animation baked into meshes, used to draw people far away or in big crowds without an animator: one mesh per
/// (possibly reduced) frame plus where head, hands and crate attachment are in that frame.
/// </summary>
public class MeshAnimation : ScriptableObject
{
    [Serializable]
    public class MeshAnimationFrameData
    {
        [Serializable]
        public struct TransformData
        {
            /// <summary>
            /// Relative to the baked mesh, so the attachment points follow each frame.
            /// </summary>
            public Vector3 localPosition;

            public Quaternion localRotation;
        }

        public Mesh mesh;

        public TransformData headTransform;

        public TransformData rightHandTransform;

        public TransformData leftHandTransform;

        public TransformData crateAttachmentTransform;
    }

    /// <summary>
    /// How many times per second the animation plays.
    /// </summary>
    public float animationSpeed = 1f;

    /// <summary>
    /// The frame count of the animation before baking.
    /// </summary>
    public int originalFrameCount = 1;

    /// <summary>
    /// Only every frameReduction-th frame of the original was baked.
    /// </summary>
    public int frameReduction = 1;

    /// <summary>
    /// The baked frames in playback order, one entry per kept frame. With frameReduction 3, a
    /// 30-frame original keeps frames 0, 3, …, 27, which is 10 entries.
    /// </summary>
    public MeshAnimationFrameData[] frameData = new MeshAnimationFrameData[0];
}
