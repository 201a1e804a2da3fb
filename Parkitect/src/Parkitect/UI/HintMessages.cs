using System;
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
    // The control hints at the edge of the screen ("Press R to rotate"): builders and tools show the hints that
    // apply to them by identifier and hide them again. The text of each hint is set up in the hint list; key
    // tokens in it show the keys the player has bound.
    public class HintMessages : MonoBehaviour
    {
        [Serializable]
        public class HintMessage
        {
            public string identifier;

            [TextArea] public string text;
        }

        public static HintMessages Instance { get; private set; }

        [SerializeField] private List<HintMessage> hintMessages = new List<HintMessage>();

        private readonly Dictionary<string, HintMessageEntry> visibleEntries = new Dictionary<string, HintMessageEntry>();

        private void Awake()
        {
            // A second instance is only logged; the newest one becomes Instance.
            if (Instance != null)
            {
                Debug.LogError("There already is an existing HintMessages instance!");
            }

            Instance = this;
        }

        public void setVisible(string messageIdentifier, bool visible)
        {
            HintMessageEntry entry;
            // The entry may be a destroyed object still in the dictionary; Unity's null check
            // treats it as missing.
            visibleEntries.TryGetValue(messageIdentifier, out entry);

            if (!visible)
            {
                if (entry != null)
                {
                    Destroy(entry.gameObject);
                }

                // Hiding an identifier that is not shown does nothing.
                visibleEntries.Remove(messageIdentifier);
                return;
            }

            // Showing a hint twice keeps one entry.
            if (entry != null)
            {
                return;
            }

            HintMessage hintMessage = hintMessages.Find(message => message.identifier == messageIdentifier);
            if (hintMessage == null)
            {
                Debug.LogWarning("There is no hint message \"" + messageIdentifier + "\".", this);
                return;
            }

            entry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.hintMessageEntryGO, transform, false);
            // Translated first, then the key tokens are replaced in the translated text.
            entry.setText(TextUtility.replaceKeyTokens(I18N.GetString(hintMessage.text)));
            visibleEntries[messageIdentifier] = entry;
        }

        public void hideAll()
        {
            foreach (HintMessageEntry entry in visibleEntries.Values)
            {
                // Entries may already be destroyed along with their parent.
                if (entry != null)
                {
                    Destroy(entry.gameObject);
                }
            }

            visibleEntries.Clear();
        }
    }
}
