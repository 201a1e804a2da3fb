using System;
using UnityEngine;

namespace Parkitect.UI
{
    // Marks a canvas with what it shows, so that GameController.setUICanvasVisibility can show or hide all
    // canvases of some kinds at once (the options menu hides the menus, the settings window the windows).
    [RequireComponent(typeof(Canvas))]
    public class UICanvas : MonoBehaviour
    {
        /// <summary>
        /// flags: a canvas can carry several tags and one mask can pick several kinds at once
        /// </summary>
        [Flags]
        public enum UICanvasTag
        {
            Menu = 1 << 0,
            Windows = 1 << 1,
            Notification = 1 << 2,
            WorldOverlay = 1 << 3,
            WorldSpace = 1 << 4,
            Tutorial = 1 << 5
        }

        public UICanvasTag canvasTag;
    }
}
