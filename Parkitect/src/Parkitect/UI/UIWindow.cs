/*
 * Window content that records the frame it is attached to. windowFrame stays null until
 * onAttachedToWindowFrame is called.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class UIWindow : UIWindowBase
    {	
        public UIWindowFrame windowFrame { get; private set; }

        public virtual void onAttachedToWindowFrame(UIWindowFrame windowFrame)
        {
            this.windowFrame = windowFrame;
        }
    }
}
