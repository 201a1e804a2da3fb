/*
 * One row in the attraction list, showing the name, status toggles, an entrance-fee input and one
 * status line. setObject fills the fields and subscribes to the attraction's guest, condition,
 * state, fee, name and satisfaction events and to each station controller's queue event. unbind
 * removes the same handlers, and updateStatusUI chooses what the status line shows from the
 * current sort.
 */
using Parkitect.UI;
using System.Text;
using TMPro;

namespace Parkitect.UI
{
    public class AttractionListEntry : UIListPanelEntry<Attraction>
    {
        [UnityEngine.SerializeField]
        private TextMeshProUGUI attractionNameText;

        [UnityEngine.SerializeField]
        private AttractionStatusToggles attractionStatusToggles;

        [UnityEngine.SerializeField]
        private TextMeshProUGUI statusText;

        [UnityEngine.SerializeField]
        private UIUnitInputField entranceFeeInput;

        /// <summary>
        /// Starts as ALPHABETICAL, the enum's first value, which falls through to the state and
        /// guest-count text.
        /// </summary>
        private Sort sort;

        public override void setObject(Attraction listObject)
        {
            base.setObject(listObject);

            attractionStatusToggles.setAttraction(listObject);
            entranceFeeInput.setValue(listObject.entranceFee);
            // Fee editing is disabled when the park setting makes ride entrance fees free.
            entranceFeeInput.inputField.interactable = !GameController.Instance.park.settings.freeRideEntranceFees;


            updateNameUI();
            updateStatusUI();

            listObject.OnGuestsOnRideChanged.mainThreadEvent += updateStatusUI;
            listObject.OnConditionChanged.mainThreadEvent += updateStatusUI;
            listObject.OnStateChanged.mainThreadEvent += onAttractionStateChanged;
            listObject.OnEntranceFeeChanged += onEntranceFeeChanged;
            listObject.OnCustomizedNameChanged += updateNameUI;
            
            listObject.OnSatisfactionRateChanged.mainThreadEvent += updateStatusUI;
            
            // Queue changes at every station update the status line, because the guest text
            // includes queue counts.
            foreach (StationController sc in getObject().getStationControllers())
            {
                sc.OnQueueingGuestsChanged.mainThreadEvent += updateStatusUI;
            }
        }

        /// <summary>
        /// Must remove every handler that setObject added. Station handlers are removed from
        /// whatever getStationControllers returns at this point.
        /// </summary>
        protected override void unbind()
        {
            base.unbind();

            entryObject.OnGuestsOnRideChanged.mainThreadEvent -= updateStatusUI;
            entryObject.OnConditionChanged.mainThreadEvent -= updateStatusUI;
            entryObject.OnStateChanged.mainThreadEvent -= onAttractionStateChanged;
            entryObject.OnEntranceFeeChanged -= onEntranceFeeChanged;
            entryObject.OnCustomizedNameChanged -= updateNameUI;
            
            entryObject.OnSatisfactionRateChanged.mainThreadEvent -= updateStatusUI;
            
            foreach (StationController sc in getObject().getStationControllers())
            {
                sc.OnQueueingGuestsChanged.mainThreadEvent -= updateStatusUI;
            }
        }

        /// <summary>
        /// Copies a fee change made elsewhere back into the input field.
        /// </summary>
        private void onEntranceFeeChanged()
        {
            entranceFeeInput.setValue(getObject().entranceFee);
        }

        /// <summary>
        /// Handles the input field, writing the value the user entered to the attraction.
        /// </summary>
        public void onChangeEntranceFee(float entranceFee)
        {
            getObject().setEntranceFee(entranceFee);
        }

        /// <summary>
        /// The previous state is ignored; only the status line is refreshed.
        /// </summary>
        private void onAttractionStateChanged(Attraction.State previousState)
        {
            updateStatusUI();
        }

        private void updateNameUI()
        {
            attractionNameText.text = getObject().getCustomizedName();
        }
        
        private void updateStatusUI()
        {
            // Each non-alphabetical sort shows its matching value, so the list's sort key stays
            // visible on every row.
            if (sort == Sort.PROFIT_LAST_MONTH)
            {
                statusText.text = I18N.GetString("Profit last month: {0}", TextUtility.formatMoney(getObject().getProfitLastMonth()));
            }
            else if (sort == Sort.PROFIT_TOTAL)
            {
                statusText.text = I18N.GetString("Total Profit: {0}", TextUtility.formatMoney(getObject().getTotalProfit()));
            }
            else if (sort == Sort.SATISFACTION)
            {
                statusText.text = I18N.GetString("Satisfaction: {0}", TextUtility.formatPercentage(getObject().getSatisfactionRate(), 0));
            }
            else if (sort == Sort.EXCITEMENT)
            {
                statusText.text = I18N.GetString("Excitement: {0}", TextUtility.formatExcitementRating(getObject().getExcitementRating()));
            }
            else if (sort == Sort.INTENSITY)
            {
                statusText.text = I18N.GetString("Intensity: {0}", TextUtility.formatIntensityRating(getObject().getIntensityRating(), true));
            }
            else if (sort == Sort.NAUSEA)
            {
                statusText.text = I18N.GetString("Nausea: {0}", TextUtility.formatNauseaRating(getObject().getNauseaRating(), true));
            }
            else
            {
                // A closed or broken ride shows its state description; an open, working ride shows
                // "2 guests on ride, 5 in queue" style counts.
                if (getObject().state != Attraction.State.OPENED || getObject().isBroken())
                {
                    statusText.text = getObject().getStateDescription();
                }
                else
                {
                    statusText.text = I18N.GetString("{0} guests on ride, {1} in queue", getObject().getGuestsOnRideCount(), getObject().getQueueingGuestsCount());
                }   
            }
        }
        
        public void setSort(Sort sort)
        {
            // Setting the same sort again does nothing, so no redundant text rebuild happens.
            if (this.sort == sort)
            {
                return;
            }
            
            this.sort = sort;
            updateStatusUI();
        }

        /// <summary>
        /// Every value except ALPHABETICAL selects a specific status line in updateStatusUI.
        /// </summary>
        public enum Sort
        {
            ALPHABETICAL,
            PROFIT_LAST_MONTH,
            PROFIT_TOTAL,
            SATISFACTION,
            EXCITEMENT,
            INTENSITY,
            NAUSEA
        }
        
        public void onClicked()
        {
            // Row click opens the attraction's own info window.
            getObject().onOpenInfoWindow();
        }

        public void onFocusCameraClicked()
        {
            // Pans the camera to the attraction's position.
            GameController.Instance.cameraController.panTo(getObject().transform.position, false);
        }
    }
}
