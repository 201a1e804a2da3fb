/*
 * Edits a path text sign: its text, which kinds of people may not enter, and symbols inserted at
 * the caret. setObject copies the sign's state into the controls. The toggle handlers write a
 * restriction to the sign and then replace the text with a label that describes the restrictions.
 * LateUpdate records the caret while the field has focus, so insertSymbol can insert where the
 * user was typing after a click on the symbol panel. It also reapplies a pending caret position
 * after the field is reactivated.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class PathTextSignInfoWindow : ObjectInfoWindow<PathTextSign>
    {
        [SerializeField] InputField textInput;

        [SerializeField] Toggle noEntryForGuestsToggle;
        [SerializeField] Toggle noEntryForJanitorsToggle;
        [SerializeField] Toggle noEntryForHaulersToggle;
        [SerializeField] Toggle noEntryForMechanicsToggle;
        [SerializeField] Toggle noEntryForSecurityToggle;
        [SerializeField] Toggle noEntryForEntertainersToggle;

        [SerializeField] TextSymbolsPanel symbolPanel;

        /// <summary>
        /// Set by setCaretPosition and cleared by LateUpdate once the field has focus and the caret
        /// has been reapplied.
        /// </summary>
        bool updateCursorPosition = false;
        /// <summary>
        /// Last caret index seen while the field had focus; insertSymbol advances it past the
        /// inserted text.
        /// </summary>
        int caretPosition = 0;

        public override void setObject(PathTextSign pathTextSign)
        {
            base.setObject(pathTextSign);

            // An empty sign text leaves whatever the field already shows.
            if (!string.IsNullOrEmpty(pathTextSign.text))
                textInput.text = pathTextSign.text;

            // Writing isOn can fire the change handlers below; their equality checks make them
            // return early, so loading a sign does not overwrite its text with a generated label.
            noEntryForGuestsToggle.isOn = pathTextSign.isNoEntryForGuests;
            noEntryForJanitorsToggle.isOn = pathTextSign.isNoEntryForJanitors;
            noEntryForHaulersToggle.isOn = pathTextSign.isNoEntryForHaulers;
            noEntryForMechanicsToggle.isOn = pathTextSign.isNoEntryForMechanics;
            noEntryForSecurityToggle.isOn = pathTextSign.isNoEntryForSecurity;
            noEntryForEntertainersToggle.isOn = pathTextSign.isNoEntryForEntertainers;

            symbolPanel.pathTextSignInfoWindow = this;
        }

        public void onTextChanged(string text)
        {
            getObject().setText(text);
        }

        void LateUpdate()
        {
            // Runs only while focused, because clicking a symbol button moves focus away and the
            // last recorded caret must survive until insertSymbol uses it.
            if (textInput.isFocused)
            {
                if (updateCursorPosition)
                {
                    updateCursorPosition = false;

                    // Anchor, focus and caret all get the same index, which leaves no selection,
                    // just a caret at the stored position.
                    textInput.selectionAnchorPosition = caretPosition;
                    textInput.selectionFocusPosition = caretPosition;
                    textInput.caretPosition = caretPosition;
                }

                caretPosition = textInput.caretPosition;
            }
        }

        /// <summary>
        /// Ignores calls that would not change the sign; otherwise it updates the flag and
        /// regenerates the label. The guest, janitor, hauler, mechanic, security and entertainer
        /// handlers all follow this pattern.
        /// </summary>
        public void onNoEntryForGuestsChanged(bool noEntry)
        {
            if (getObject().isNoEntryForGuests == noEntry)
                return;

            getObject().setIsNoEntryForGuests(noEntry);

            setNoEntryText();
        }

        public void onNoEntryForJanitorsChanged(bool noEntry)
        {
            if (getObject().isNoEntryForJanitors == noEntry)
                return;

            getObject().setIsNoEntryForJanitors(noEntry);

            setNoEntryText();
        }

        public void onNoEntryForHaulersChanged(bool noEntry)
        {
            if (getObject().isNoEntryForHaulers == noEntry)
                return;

            getObject().setIsNoEntryForHaulers(noEntry);

            setNoEntryText();
        }

        public void onNoEntryForMechanicsChanged(bool noEntry)
        {
            if (getObject().isNoEntryForMechanics == noEntry)
                return;

            getObject().setIsNoEntryForMechanics(noEntry);

            setNoEntryText();
        }

        public void onNoEntryForSecurityChanged(bool noEntry)
        {
            if (getObject().isNoEntryForSecurity == noEntry)
                return;

            getObject().setIsNoEntryForSecurity(noEntry);

            setNoEntryText();
        }

        public void onNoEntryForEntertainersChanged(bool noEntry)
        {
            if (getObject().isNoEntryForEntertainers == noEntry)
                return;

            getObject().setIsNoEntryForEntertainers(noEntry);

            setNoEntryText();
        }

        /// <summary>
        /// Chooses one of four labels. Staff count as blocked only when all five staff flags are
        /// set. For example, blocking guests and only janitors gives Staff Only; blocking nothing
        /// gives Restricted Area. The chosen text replaces what the user typed.
        /// </summary>
        private void setNoEntryText()
        {
            var isNoEntryForStaff = getObject().isNoEntryForJanitors
                     && getObject().isNoEntryForHaulers
                     && getObject().isNoEntryForMechanics
                     && getObject().isNoEntryForSecurity
                     && getObject().isNoEntryForEntertainers;

            if (getObject().isNoEntryForGuests && isNoEntryForStaff)
            {
                textInput.text = '✕' + I18N.GetString("No Entry") + '✕';
            }
            else if (getObject().isNoEntryForGuests)
            {
                textInput.text = '✕' + I18N.GetString("Staff Only") + '✕';
            }
            else if (isNoEntryForStaff)
            {
                textInput.text = '✕' + I18N.GetString("Guests Only") + '✕';
            }
            else
                textInput.text = '✕' + I18N.GetString("Restricted Area") + '✕';
        }

        public void onToggleSymbolPanel()
        {
            // Refocuses the field afterwards so the caret returns to where it was.
            symbolPanel.gameObject.SetActive(!symbolPanel.gameObject.activeSelf);
            setCaretPosition();
        }

        public void insertSymbol(string symbol)
        {
            // The text may have shrunk since the caret was recorded. For example, text "AB" with a
            // stored caret of 5 is clamped to 2, the symbol is appended, and the caret moves to 2
            // plus the symbol's length.
            caretPosition = Mathf.Clamp(caretPosition, 0, textInput.text.Length);
            textInput.text = textInput.text.Insert(caretPosition, symbol);
            caretPosition += symbol.Length;
            setCaretPosition();
        }

        /// <summary>
        /// Activates the field and defers the caret restore to LateUpdate, which applies it only
        /// once the field reports focus.
        /// </summary>
        public void setCaretPosition()
        {
            textInput.ActivateInputField();
            this.updateCursorPosition = true;
        }
    }
}
