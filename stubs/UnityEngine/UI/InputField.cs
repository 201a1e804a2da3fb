// Part of the stand-in for Unity's uGUI / TextMeshPro / EventSystems.
// UGUI's InputField (text with its character limit, focus through the event system, caret
// and selection, onValueChanged and onEndEdit). There is no keyboard: text comes in through `text`.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public bool shouldActivateOnSelect = true;

        [NonSerialized] protected int m_CaretPosition;
        [NonSerialized] protected int m_CaretSelectPosition;
        [NonSerialized] private bool m_AllowInput;
        [NonSerialized] private bool m_ShouldActivateNextUpdate;

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value); }
        }

        public int caretPosition
        {
            get { return m_CaretSelectPosition; }
            set
            {
                selectionAnchorPosition = value;
                selectionFocusPosition = value;
            }
        }

        public int selectionAnchorPosition
        {
            get { return m_CaretPosition; }
            set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        public int selectionFocusPosition
        {
            get { return m_CaretSelectPosition; }
            set { m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        private void SetText(string value)
        {
            // In its default single-line mode, Unity's InputField also takes newlines and tabs out
            // of the text, while this stub keeps them.
            string newText = InputText.Apply(value, m_CharacterLimit);
            if (newText == m_Text)
            {
                return;
            }
            m_Text = newText;
            m_CaretPosition = Mathf.Min(m_CaretPosition, m_Text.Length);
            m_CaretSelectPosition = Mathf.Min(m_CaretSelectPosition, m_Text.Length);
            m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
        }

        // As in Unity, focus comes at the next LateUpdate, with the whole text selected.
        public void ActivateInputField()
        {
            if (m_TextComponent == null || !IsActive() || !IsInteractable())
            {
                return;
            }
            m_ShouldActivateNextUpdate = true;
        }

        protected virtual void LateUpdate()
        {
            if (!m_ShouldActivateNextUpdate)
            {
                return;
            }
            m_ShouldActivateNextUpdate = false;
            if (isFocused || EventSystem.current == null)
            {
                return;
            }
            if (EventSystem.current.currentSelectedGameObject != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            m_AllowInput = true;
            m_CaretPosition = m_Text.Length;
            m_CaretSelectPosition = 0;
            UpdateLabel();
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput)
            {
                return;
            }
            m_AllowInput = false;
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
            if (m_TextComponent != null && IsInteractable())
            {
                m_CaretPosition = m_CaretSelectPosition = 0;
                m_OnEndEdit.Invoke(m_Text);
            }
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            m_ShouldActivateNextUpdate = false;
            base.OnDisable();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (shouldActivateOnSelect)
            {
                ActivateInputField();
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            ActivateInputField();
        }
    }

    // The text rule that InputField and TMP_InputField share: no NUL characters, the character limit applied.
    internal static class InputText
    {
        public static string Apply(string value, int characterLimit)
        {
            value = (value ?? string.Empty).Replace("\0", string.Empty);
            return characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
        }
    }
}
