/*
 * Button that collapses and expands the side menu's buttons, with the state kept in
 * Settings.sideMenuIsHidden. Start restores a saved hidden state by hiding each button instantly
 * and turning this button to 180 degrees. A click flips the setting, rotates the button to 180 or
 * 0 degrees, and hides or shows the menu buttons one by one, 0.03 seconds apart.
 */
using System.Collections;
using UnityEngine;

namespace Parkitect.UI
{
    public class SideMenuHiderButton : MonoBehaviour
    {
        public Transform sideMenu;

        private UIMenuButton[] menuButtons;

        private RectTransform rectTransform;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // Collected once, so menu buttons added to the side menu later are not included.
            menuButtons = sideMenu.GetComponentsInChildren<UIMenuButton>();
        }

        private void Start()
        {
            if (Settings.Instance.sideMenuIsHidden)
            {
                foreach (UIMenuButton menuButton in menuButtons)
                {
                    menuButton.hideInstantly();
                }

                StartCoroutine(animateRotation(180));
            }
        }

        public void onClick()
        {
            // Clicks are ignored while the side menu itself is inactive.
            if (!sideMenu.gameObject.activeSelf)
            {
                return;
            }

            Settings.Instance.sideMenuIsHidden = !Settings.Instance.sideMenuIsHidden;

            // Stops a previous rotation and any staggered sequence still running before starting
            // new ones.
            StopAllCoroutines();

            if (Settings.Instance.sideMenuIsHidden)
            {
                StartCoroutine(animateRotation(180));
            }
            else
            {
                StartCoroutine(animateRotation(0));
            }

            StartCoroutine(staggeredShowHide());
        }

        IEnumerator staggeredShowHide()
        {
            foreach (UIMenuButton menuButton in menuButtons)
            {
                // Reads the setting at each step, so every button follows the latest state.
                if (Settings.Instance.sideMenuIsHidden)
                {
                    menuButton.hide();
                }
                else
                {
                    menuButton.show();
                }

                yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(0.03f));
            }
        }

        IEnumerator animateRotation(float angle)
        {
            Vector3 rotation = rectTransform.localEulerAngles;
            // DeltaAngle treats 360 and 0 as equal, so the loop ends even though localEulerAngles
            // may read back wrapped.
            while (Mathf.Abs(Mathf.DeltaAngle(rotation.z, angle)) > 0.01f)
            {
                // Moves a fraction of the remaining angle each frame: about 8% at 60 frames per
                // second, easing out. The final lines snap to the exact angle.
                rotation.z = Mathf.Lerp(rotation.z, angle, Time.unscaledDeltaTime * 5f);
                rectTransform.localEulerAngles = rotation;
                yield return null;
            }

            rotation.z = angle;
            rectTransform.localEulerAngles = rotation;
        }
    }
}
