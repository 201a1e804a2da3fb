// Part of the stand-in for Unity's uGUI / TextMeshPro / EventSystems.
// TextMeshPro's input field (text with its validation and character limit, focus through the event system,
// caret and selection, onValueChanged, onEndEdit, onSubmit, onSelect, onDeselect). There is no keyboard:
// text comes in through `text`.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public bool shouldActivateOnSelect = true;
        public bool onFocusSelectAll = true;

        [NonSerialized] protected int m_StringPosition;
        [NonSerialized] protected int m_StringSelectPosition;
        [NonSerialized] private bool m_AllowInput;
        [NonSerialized] private bool m_ShouldActivateNextUpdate;

        public OnValidateInput onValidateInput { get; set; }

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public SubmitEvent onSubmit
        {
            get { return m_OnSubmit; }
            set { m_OnSubmit = value; }
        }

        public SelectionEvent onSelect
        {
            get { return m_OnSelect; }
            set { m_OnSelect = value; }
        }

        public SelectionEvent onDeselect
        {
            get { return m_OnDeselect; }
            set { m_OnDeselect = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Math.Max(0, value); }
        }

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public int caretPosition
        {
            get { return m_StringSelectPosition; }
            set
            {
                selectionAnchorPosition = value;
                selectionFocusPosition = value;
            }
        }

        public int selectionAnchorPosition
        {
            get { return m_StringPosition; }
            set { m_StringPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        public int selectionFocusPosition
        {
            get { return m_StringSelectPosition; }
            set { m_StringSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        private void SetText(string value, bool sendCallback)
        {
            string newText = InputText.Apply(m_Text, value, m_CharacterLimit, onValidateInput == null ? (Func<string, int, char, char>)null : (t, i, c) => onValidateInput(t, i, c));
            if (newText == m_Text)
            {
                return;
            }
            m_Text = newText;
            m_StringPosition = Mathf.Min(m_StringPosition, m_Text.Length);
            m_StringSelectPosition = Mathf.Min(m_StringSelectPosition, m_Text.Length);
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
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

        // As in TextMeshPro, focus comes at the next LateUpdate (with the whole text selected if so set).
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
            if (onFocusSelectAll)
            {
                m_StringPosition = m_Text.Length;
                m_StringSelectPosition = 0;
            }
            UpdateLabel();
        }

        public void DeactivateInputField(bool clearSelection = false)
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
                m_StringPosition = m_StringSelectPosition = 0;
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
            m_OnSelect.Invoke(m_Text);
            if (shouldActivateOnSelect)
            {
                ActivateInputField();
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(m_Text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            ActivateInputField();
        }

        // Submit while editing hands the text to onSubmit and ends the edit; otherwise it starts one.
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            if (isFocused)
            {
                m_OnSubmit.Invoke(m_Text);
                DeactivateInputField();
            }
            else
            {
                m_ShouldActivateNextUpdate = true;
            }
        }
    }
}
