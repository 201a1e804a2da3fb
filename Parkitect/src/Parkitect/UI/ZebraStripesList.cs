using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /// <summary>
    /// Controls zebra-striping for a list of objects, based on the entries rather than the transform childing
    /// </summary>
    public class ZebraStripesList : UIBehaviour
    {
        /// <summary>
        /// List panel reference
        /// </summary>
        private UIListPanel m_listPanel;

        /// <summary>
        /// Available colors for zebra striping
        /// </summary>
        [SerializeField]
        private Color[] colors;

        /// <summary>
        /// Reference to the list panel
        /// </summary>
        protected UIListPanel listPanel
        {
            // The panel is looked up on the same GameObject on first use and then cached.
            get
            {
                if (m_listPanel == null)
                    m_listPanel = GetComponent<UIListPanel>();
                return m_listPanel;
            }
        }

        /// <summary>
        /// Event triggered when enabled
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            // The handler is attached only while enabled and is removed again in OnDisable, so a
            // disabled list is not restriped.
            listPanel.OnVisibleContentChanged += GraphicUpdateComplete;
        }

        /// <summary>
        /// Event triggered when disabled
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            listPanel.OnVisibleContentChanged -= GraphicUpdateComplete;
        }

        /// <summary>
        /// Updates zebra stripping once the content has been updated
        /// </summary>
        public void GraphicUpdateComplete()
        {
            foreach (IUIListPanelEntry entryUI in listPanel.getEntryUIs())
            {
                Image image = entryUI.gameObject.GetComponent<Image>();

                if (image != null)
                {
                    // Color follows the entry's bound data index rather than its child order.
                    // Entries with a negative index are not bound and keep their current color.
                    int entryIndex =  listPanel.getBoundEntryIndex(entryUI);
                    if (entryIndex < 0)
                        continue;

                    image.color = colors[entryIndex % colors.Length];
                }
            }
        }
    }
}
