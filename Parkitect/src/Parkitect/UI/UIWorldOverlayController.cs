using UnityEngine;

namespace Parkitect.UI
{
    // The screen space canvas for what marks places of the world on the screen (info pips, thought markers,
    // money labels, world tooltips): they put themselves under it and follow their world position.
    public class UIWorldOverlayController : MonoBehaviour
    {
        /// <summary>
        /// Set by the last Awake. A second instance logs an error and replaces it. Tooltips move
        /// themselves under it in their Start.
        /// </summary>
        public static UIWorldOverlayController Instance { get; private set; }

        private void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("There already is an existing UIWorldOverlayController instance!");
            }

            Instance = this;
        }
    }
}
