using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// A curve choice of the track builder: its toggle and the angle the track turns by (negative: to the left).
    /// </summary>
    public class CurveButton : MonoBehaviour
    {
        public TrackBuilderToggle toggle;

        public float angle;
    }
}
