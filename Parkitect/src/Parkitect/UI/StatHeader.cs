/*
 * Sets the title text of one category header in the stats window.
 */
namespace Parkitect.UI
{
    using TMPro;
    using UnityEngine;

    public class StatHeader : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI name;

        public void setName(string name)
        {
            this.name.text = name;
        }
    }
}
