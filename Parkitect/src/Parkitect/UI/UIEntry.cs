using UnityEngine;

namespace Parkitect.UI
{
    // A piece of UI that shows one object. setObject binds it to an object (a subclass fills in its fields and
    // subscribes to the object's events); before it is bound to another object and when it is destroyed, unbind
    // lets the subclass unsubscribe again.
    public abstract class UIEntry<T> : MonoBehaviour
    {
        private bool isBound;

        protected T entryObject { get; private set; }

        public virtual void setObject(T entryObject)
        {
            // an object set again is unbound and bound anew; isBound is cleared first so unbind
            // runs once per binding
            if (isBound)
            {
                isBound = false;
                unbind();
            }

            this.entryObject = entryObject;
            isBound = true;
        }

        public T getObject()
        {
            return entryObject;
        }

        protected virtual void unbind()
        {
        }

        protected virtual void OnDestroy()
        {
            // nothing is unbound while the game quits
            if (GameController.Instance != null && GameController.Instance.isQuittingGame)
            {
                return;
            }

            if (isBound)
            {
                isBound = false;
                unbind();
            }
        }
    }
}
