using System;
using UnityEngine;

namespace Parkitect.UI
{
    // How a window content wants its window frame to behave: title, size, where it opens, whether it can be
    // closed, pinned, minimized or resized, which other windows it closes when it opens (mask), and whether it
    // is kept after closing so that it opens again as it was (a unique tag finds it again).
    public class UIWindowSettings : MonoBehaviour
    {
        /// <summary>
        /// Flags, so Horizontal | Vertical (3) allows resizing on both axes.
        /// </summary>
        [Flags]
        public enum Resizeability
        {
            None = 0,
            Horizontal = 1 << 0,
            Vertical = 1 << 1
        }

        [Flags]
        public enum WindowMask
        {
            None = 0,
            GroundTerrainRelated = 1 << 0
        }

        public enum SpawnLocation
        {
            Default,
            BottomMenu,
            LeftMenu
        }

        public string title;

        /// <summary>
        /// Without a tag, every spawn makes a new window.
        /// </summary>
        [Tooltip("Windows with the same tag (and tag object) exist only once; opening one again brings it to the front.")]
        public string uniqueTagString;

        public bool destroyWhenClosed = true;

        public bool closable = true;

        public bool pinnable = true;

        public bool minimizable = true;

        [Tooltip("A modal window stays in front of the others and blocks the mouse tools while it is open.")]
        public bool modal;

        public Resizeability resizeability = Resizeability.None;

        public bool contentDeterminesWindowSize;

        public bool hasMaxWidth;

        public float maxWidth;

        public bool hasMaxHeight;

        public float maxHeight;

        [Tooltip("Windows sharing a mask bit close each other when they open.")]
        public WindowMask mask = WindowMask.None;

        public bool closeOthersEvenIfPinned;

        public SpawnLocation spawnLocation = SpawnLocation.Default;

        /// <summary>
        /// (0.5, 0.5) is the middle of the screen.
        /// </summary>
        [Tooltip("Where the window opens when it has no saved position, as a share of the screen.")]
        public Vector2 defaultWindowPosition = new Vector2(0.5f, 0.5f);
    }
}
