using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    // The game's input module: the standalone one that also tells which UI object the mouse pointer is over,
    // so that UIUtility can let UI elements that don't block the game's mouse tools through.
    public class AdvancedInputModule : StandaloneInputModule
    {
        public GameObject GameObjectUnderPointer()
        {
            // Uses the left mouse button's last pointer data. Before that pointer has produced any
            // event, there is none and no object is reported.
            PointerEventData pointerEventData = GetLastPointerEventData(kMouseLeftId);
            if (pointerEventData == null)
            {
                return null;
            }

            return pointerEventData.pointerCurrentRaycast.gameObject;
        }
    }
}
