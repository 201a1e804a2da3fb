/*
 * Inventory tab for a person. Each enable clears the panel, adds a money entry when the person is
 * a Guest, and adds one entry per held item. It then subscribes to the add and remove events,
 * which OnDisable unsubscribes. An added item appends a new entry, and a removed item destroys the
 * first entry bound to it.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class PersonInventoryTab : ObjectInfoTab<Person>
    {
        public PersonInventoryItemEntry personInventoryItemEntryGO;
    
        public RectTransform inventoryContentPanel;

        protected override void OnEnable()
        {
            base.OnEnable();
        
            //Clear all from last time			
            foreach (Transform transform in inventoryContentPanel)
            {
                Destroy(transform.gameObject);
            }
        
            //add guest inventory items
            if (getObject() is Guest)
            {
                addInventoryItemMoneyEntry();   
            }
        
            //init inventory for this guest
            foreach (var item in getObject().getFromInventory<Item>())
            {
                addInventoryItemEntry(item);
            }

            //subscribe to inventory change
            getObject().OnAddToInventory.mainThreadEvent += onAddToInventory;
            getObject().OnRemoveFromInventory.mainThreadEvent += onRemoveFromInventory;
        }

        /// <summary>
        /// OnDisable has to see the same object as OnEnable, because it unsubscribes through
        /// getObject() again.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
         
            getObject().OnAddToInventory.mainThreadEvent -= onAddToInventory;
            getObject().OnRemoveFromInventory.mainThreadEvent -= onRemoveFromInventory;
        }

        private void onAddToInventory(Person person, Item item)
        {
            addInventoryItemEntry(item);
        }

        private void onRemoveFromInventory(Person person, Item item)
        {
            foreach (Transform transform in inventoryContentPanel)
            {
                var uiItemEntry = transform.GetComponent<UIItemEntry>();

                // Rows without a UIItemEntry component are skipped.
                if (uiItemEntry != null && uiItemEntry.item == item)
                {
                    Destroy(transform.gameObject);
                    // Stops after one match, so if the same item has two entries, only one is
                    // removed per event.
                    break;
                }
            }
        }

        private void addInventoryItemEntry(Item item)
        {
            var itemEntryGO = GameObject.Instantiate(personInventoryItemEntryGO);
            // The entry is bound before being parented with worldPositionStays false, which keeps
            // its layout values local to the panel.
            itemEntryGO.setObject(item);
            itemEntryGO.GetComponent<RectTransform>().SetParent(inventoryContentPanel, false);
        }

        private void addInventoryItemMoneyEntry()
        {
            PersonInventoryItemMoneyEntry ie = GameObject.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.personInventoryItemMoneyEntryGO);
            ie.setPerson(getObject());
            ie.GetComponent<RectTransform>().SetParent(inventoryContentPanel, false);
        }
    }
}
