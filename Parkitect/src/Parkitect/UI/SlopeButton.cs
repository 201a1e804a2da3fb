using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// A slope choice of the track builder: its toggle and the height the track rises (or falls) over the next segment.
    /// </summary>
    public class SlopeButton : MonoBehaviour
    {
        /// <summary>
        /// Toggle that picks this slope in the track builder.
        /// </summary>
        public TrackBuilderToggle toggle;

        [Tooltip("Change of height over the segment (negative: downwards)")]
        public float deltaHeight;
    }
}
