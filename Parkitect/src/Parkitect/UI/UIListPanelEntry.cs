using UnityEngine;

namespace Parkitect.UI
{
    // The UI of one entry of a UIListPanel: the panel creates it from its entry prefab and binds it to one of
    // the panel's objects.
    public abstract class UIListPanelEntry<T> : UIEntry<T>, IUIListPanelEntry
    {
        private RectTransform __rectTransform;

        /// <summary>
        /// Looked up on first use and kept after that.
        /// </summary>
        public RectTransform rectTransform
        {
            get
            {
                if (__rectTransform == null)
                {
                    __rectTransform = GetComponent<RectTransform>();
                }

                return __rectTransform;
            }
        }

        /// <summary>
        /// Lets the panel bind an object without knowing T. The object must be a T, or the cast
        /// throws.
        /// </summary>
        void IUIListPanelEntry.setObject(object listObject)
        {
            setObject((T)listObject);
        }
    }
}
