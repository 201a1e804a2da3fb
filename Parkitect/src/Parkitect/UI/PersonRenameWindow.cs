/*
 * Dialog for editing a person's forename, nickname and surname. confirm raises OnConfirmed with
 * the three field values and then closes; close on its own closes without raising it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class PersonRenameWindow : UIWindow
    {
        [SerializeField] TMPro.TMP_InputField firstNameInput;
        [SerializeField] TMPro.TMP_InputField nicknameInput;
        [SerializeField] TMPro.TMP_InputField lastNameInput;

        /// <summary>
        /// Parameters are passed in first, nickname, last order, matching the inputs.
        /// </summary>
        public delegate void OnConfirmedHandler(string firstName, string nickname, string lastName);
        public event OnConfirmedHandler OnConfirmed;

        public void setName(string firstName, string nickname, string lastName)
        {
            firstNameInput.text = firstName;
            nicknameInput.text = nickname;
            lastNameInput.text = lastName;
        }

        public void close()
        {
            windowFrame.close();
        }

        /// <summary>
        /// The event is raised before the window closes, and only if someone subscribed; the window
        /// closes either way.
        /// </summary>
        public void confirm()
        {
            if (OnConfirmed != null)
            {
                OnConfirmed.Invoke(firstNameInput.text, nicknameInput.text, lastNameInput.text);
            }

            close();
        }
    }
}
