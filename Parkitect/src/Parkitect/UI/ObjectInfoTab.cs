/*
 * Base for a tab inside an object info window. setObject stores the shown object and subscribes
 * onWindowClose to the enclosing UIWindowFrame's close event, and the empty virtual hooks leave
 * room for subclasses to override.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public abstract class ObjectInfoTab<T> : MonoBehaviour
    {
        private T t;

        protected UIWindowFrame windowFrame;

        public virtual void setObject(T t)
        {
            this.t = t;
            windowFrame = GetComponentInParent<UIWindowFrame>();
            windowFrame.OnClose += onWindowClose;
        }

        protected T getObject()
        {
            return t;
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void onWindowClose(UIWindowFrame window)
        {
        }
    }
}
