/*
 * Keeps a list panel of the park's guests in step with the park while this tab is active. Awake
 * sets up the panel once with its entry prefab, a sort delegate and a filter-word extractor. Each
 * time the tab is enabled it rebuilds the whole list from the park's current guests, then follows
 * enter and leave events that add or remove single entries until it is disabled.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class GuestsOverviewTab: MonoBehaviour
    {
        [SerializeField] private Transform contentPanel;

        private UIListPanel guestListPanel;

        private void Awake()
        {
            guestListPanel = contentPanel.GetComponent<UIListPanel>();
            guestListPanel.setEntryUIGO(UIAssetManager.Instance.guestEntryGO);
            guestListPanel.setSortMethod(UIListPanelDelegates.SortPeople);
            guestListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsSerializedMonoBehaviour);
        }

        private void OnEnable()
        {
            // The list is rebuilt before subscribing because no events arrive while the tab is
            // disabled, so guests who came or went in that time would otherwise be missed.
            updateGuestList();

            EventManager.Instance.OnGuestEnteredPark += addGuestEntry;
            EventManager.Instance.OnGuestLeftPark += onGuestRemoved;
        }

        private void OnDisable()
        {
            if(GameController.Instance.isQuittingGame)
                return;

            EventManager.Instance.OnGuestEnteredPark -= addGuestEntry;
            EventManager.Instance.OnGuestLeftPark -= onGuestRemoved;
        }

        private void updateGuestList()
        {
            guestListPanel.clear();
            foreach (Guest g in GameController.Instance.park.getGuests())
                addGuestEntry(g);
        }

        private void addGuestEntry(Guest guest)
        {
            guestListPanel.addEntry(guest);
        }

        private void onGuestRemoved(Guest guest)
        {
            guestListPanel.removeEntry(guest);
        }
    }
}
