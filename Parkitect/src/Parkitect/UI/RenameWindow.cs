/*
 * Single-field rename dialog. setName prefills the field, and confirm raises OnConfirmed with the
 * typed name before closing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class RenameWindow : UIWindow
    {
        [SerializeField] TMPro.TMP_InputField nameInput;

        public delegate void OnConfirmedHandler(string name);
        public event OnConfirmedHandler OnConfirmed;

        public void setName(string name)
        {
            // A null or empty name leaves the field's current text as it is.
            if (String.IsNullOrEmpty(name))
                return;

            nameInput.text = name;
        }

        public void close()
        {
            windowFrame.close();
        }

        /// <summary>
        /// Raises the event only when there are subscribers, then closes in any case.
        /// </summary>
        public void confirm()
        {
            if (OnConfirmed != null)
            {
                OnConfirmed.Invoke(nameInput.text);
            }

            close();
        }
    }
}
