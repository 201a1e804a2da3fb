/*
 * Shows one child object per progress state, hiding the previous one first.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class ProgressIcon : MonoBehaviour
    {
        public enum State { NONE,WORKING,SUCCESS,FAILURE}

        [SerializeField]
        private GameObject[] stateObjects;

        private GameObject activeStateObject;

        public void setState(State state)
        {
            if (activeStateObject != null)
            {
                activeStateObject.SetActive(false);
            }

            // States map to array slots by enum value minus one. NONE gives -1 and shows nothing,
            // WORKING maps to 0, SUCCESS to 1 and FAILURE to 2, so stateObjects needs those three
            // in that order.
            int stateIndex = ((int)state) - 1;

            if (stateIndex < 0)
            {
                activeStateObject = null;
                return;
            }

            activeStateObject = stateObjects[stateIndex];
            activeStateObject.SetActive(true);
        }
    }
}
