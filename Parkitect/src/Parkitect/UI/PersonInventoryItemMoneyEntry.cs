/*
 * Shows a person's money with a sprite chosen by amount, updated from the person's money event.
 * Above 125 shows moneyLots, above 50 shows moneyMedium, and anything else shows moneyLittle: 50
 * gives little, 51 medium, 126 lots.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
    public class PersonInventoryItemMoneyEntry : MonoBehaviour
    {   
        public Sprite moneyLittle;
        public Sprite moneyMedium;
        public Sprite moneyLots;

        [SerializeField]
        private Image image;
        [SerializeField]
        private TextMeshProUGUI nameText;
    
        private Person person;
    
        public void setPerson(Person person)
        {
            this.person = person;

            person.OnMoneyChanged.mainThreadEvent += onMoneyChanged;
        
            // Called once directly so the display is filled before any change arrives.
            onMoneyChanged(person);
        }
    
        private void OnDestroy()
        {
            // Reads person to unsubscribe, so it relies on setPerson having run.
            person.OnMoneyChanged.mainThreadEvent -= onMoneyChanged;
        }
    
        private void onMoneyChanged(Person person)
        {
            nameText.text = TextUtility.formatMoney(person.Money);

            image.sprite = moneyLittle;

            if (person.Money > 125)
            {
                image.sprite = moneyLots;
            }
            else if (person.Money > 50)
            {
                image.sprite = moneyMedium;
            }
        }
    }
}
