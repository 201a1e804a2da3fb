using UnityEngine;

namespace Parkitect.UI
{
    // Knows which collapsible world tooltip is the active one (the one whose list entry the mouse is over): only
    // that one is expanded, the others stay collapsed.
    public class WorldTooltipController : MonoBehaviour
    {
        private static WorldTooltipController __instance;

        private WorldTooltip activeTooltip;

        /// <summary>
        /// Created on first access, so any caller gets a controller. Unity's == null is also true
        /// for a destroyed controller, and then a new one is made.
        /// </summary>
        public static WorldTooltipController Instance
        {
            get
            {
                if (__instance == null)
                {
                    GameObject controllerGO = new GameObject("WorldTooltipController");
                    __instance = controllerGO.AddComponent<WorldTooltipController>();
                }

                return __instance;
            }
        }

        public void setActive(WorldTooltip tooltip)
        {
            // Setting the same tooltip again would collapse and re-expand it, so it returns early.
            // Passing null collapses the current one and leaves none active.
            if (tooltip == activeTooltip)
            {
                return;
            }

            if (activeTooltip != null)
            {
                activeTooltip.setExpanded(false);
            }

            activeTooltip = tooltip;
            if (activeTooltip != null)
            {
                activeTooltip.setExpanded(true);
            }
        }

        // without making a controller when there is none (the tooltip may go with its scene)
        public static void onTooltipDestroyed(WorldTooltip tooltip)
        {
            if (__instance != null && __instance.activeTooltip == tooltip)
            {
                __instance.activeTooltip = null;
            }
        }
    }
}
