/*
 * Two toggles show a shop's open or closed state and let the player change it. setShop binds to
 * the shop's state-changed event, and a later setShop or OnDestroy removes that binding. Opening
 * first asks the shop whether it can open. If it cannot, an error message is shown and the closed
 * toggle is switched back on.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ShopStatusToggles : MonoBehaviour
    {
        [SerializeField]
        private Toggle openedToggle;
        
        [SerializeField]
        private Toggle closedToggle;

        private Shop shop;
        
        /// <summary>
        /// Unbinding first means calling setShop again moves the subscription to the new shop
        /// instead of leaving the old one attached.
        /// </summary>
        public void setShop(Shop shop)
        {
            unbind();

            this.shop = shop;
            updateStateUI();
            
            shop.OnStateChanged.mainThreadEvent += onStateChanged;
        }

        private void OnDestroy()
        {
            unbind();
        }
        
        private void unbind()
        {
            if (shop != null)
            {
                shop.OnStateChanged.mainThreadEvent -= onStateChanged;
            }
        }

        private void onStateChanged()
        {
            updateStateUI();
        }
        
        /// <summary>
        /// Only the toggle that matches the state is switched on. The other one is left to the
        /// toggles' own switching behaviour.
        /// </summary>
        private void updateStateUI()
        {
            if (shop.opened)
            {
                openedToggle.isOn = true;
            }
            else
            {
                closedToggle.isOn = true;
            }
        }

        /// <summary>
        /// Only the switch-on event is acted on. When the shop refuses to open, the closed toggle
        /// is switched on again so the display still shows it as closed.
        /// </summary>
        public void onChangeOpened(bool opened)
        {
            if (opened)
            {
                string errorMessage;
                if (!shop.canOpen(out errorMessage))
                {
                    ErrorMessageController.showErrorMessage(errorMessage);
                    closedToggle.isOn = true;
                }
                else
                {
                    shop.open();
                }
            }
        }

        public void onChangeClosed(bool closed)
        {
            if (closed)
            {
                shop.close();
            }
        }
    }
}
