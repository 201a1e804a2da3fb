/*
 * Base window that shows one SerializedMonoBehaviour. setObject ignores a repeat of the current
 * object; otherwise it listens for the object's destruction and passes it to every ObjectInfoTab
 * child, inactive ones included. It then hooks the frame's close event, places the frame just
 * beside the mouse and calls onSetupWindow. Destroying the object closes the window, and closing
 * removes the destroy handler; both steps are skipped while the game quits.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public abstract class ObjectInfoWindow<T> : UIWindow
        where T : SerializedMonoBehaviour
    {
        private T t;

        public virtual void setObject(T t)
        {
            if (this.t == t) return;

            this.t = t;
            t.OnDestroyed += onDoesntExistAnymore;

            foreach (var objectInfoTab in GetComponentsInChildren<ObjectInfoTab<T>>(true))
                objectInfoTab.setObject(t);

            windowFrame.OnClose += onWindowClose;
            windowFrame.setToScreenPosition(Input.mousePosition + new Vector3(15, -25));

            onSetupWindow();
        }

        protected T getObject()
        {
            return t;
        }

        protected virtual void onWindowClose(UIWindowFrame window)
        {
            if (GameController.Instance.isQuittingGame)
                return;

            if (t != null)
                t.OnDestroyed -= onDoesntExistAnymore;
        }

        protected virtual void onDoesntExistAnymore()
        {
            if (GameController.Instance.isQuittingGame)
                return;

            windowFrame.close();
        }

        protected virtual void onSetupWindow()
        {
        }
    }
}
