// Part of the stand-in for Unity's uGUI / TextMeshPro / EventSystems.
// Slider and Scrollbar (values clamped and stepped as in Unity, onValueChanged raised on change) and
// ScrollRect (a normalized scroll position kept in step with its scrollbars; nothing is drawn or moved on
// screen).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        /// <summary>
        /// A plain field in this stub that nothing reads, so a value change never resizes it; in
        /// Unity, fillRect is a property, and each value change moves this rect's anchors to show
        /// the filled part.
        /// </summary>
        public RectTransform fillRect;

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                if (m_MinValue != value)
                {
                    m_MinValue = value;
                    Set(m_Value);
                }
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                if (m_MaxValue != value)
                {
                    m_MaxValue = value;
                    Set(m_Value);
                }
            }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set
            {
                if (m_WholeNumbers != value)
                {
                    m_WholeNumbers = value;
                    Set(m_Value);
                }
            }
        }

        public virtual float value
        {
            get { return wholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        public float normalizedValue
        {
            get
            {
                if (Mathf.Approximately(minValue, maxValue))
                {
                    return 0f;
                }
                return Mathf.InverseLerp(minValue, maxValue, value);
            }
            set { this.value = Mathf.Lerp(minValue, maxValue, value); }
        }

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private float ClampValue(float input)
        {
            float newValue = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }
            return newValue;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(newValue);
            }
        }
    }

    /// <summary>
    /// No handle rect or direction in this stub, so a change of value or size moves nothing on
    /// screen; Unity's Scrollbar places and sizes its handle from value and size on each change.
    /// </summary>
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;
        [SerializeField] private int m_NumberOfSteps;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public float value
        {
            get
            {
                float val = m_Value;
                if (m_NumberOfSteps > 1)
                {
                    val = Mathf.Round(val * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                }
                return val;
            }
            set { Set(value); }
        }

        public float size
        {
            get { return m_Size; }
            set { m_Size = Mathf.Clamp01(value); }
        }

        public ScrollEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback = true)
        {
            float currentValue = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (currentValue == value)
            {
                return;
            }
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;

        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        /// <summary>
        /// Stored on its own in this stub and never applied to the content; Unity's ScrollRect
        /// works this position out from where the content sits against the viewport, and it sets
        /// the position by moving the content.
        /// </summary>
        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public Scrollbar horizontalScrollbar
        {
            get { return m_HorizontalScrollbar; }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { SetNormalizedPosition(value, 1); }
        }

        private RectTransform viewRect
        {
            get { return viewport != null ? viewport : (RectTransform)transform; }
        }

        // How far the content reaches beyond the view along an axis (0 when it fits).
        private float HiddenLength(int axis)
        {
            if (content == null)
            {
                return 0f;
            }
            return Mathf.Max(0f, content.rect.size[axis] - viewRect.rect.size[axis]);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (movementType == MovementType.Clamped)
            {
                value = Mathf.Clamp01(value);
            }
            if (m_NormalizedPosition[axis] == value)
            {
                return;
            }
            m_NormalizedPosition[axis] = value;
            UpdateScrollbars();
            // Raised at once in this stub for every accepted change; Unity's ScrollRect raises
            // onValueChanged from LateUpdate, once it sees that the content or the bounds have
            // moved.
            m_OnValueChanged.Invoke(m_NormalizedPosition);
        }

        private void SetHorizontalFromScrollbar(float value)
        {
            SetNormalizedPosition(value, 0);
        }

        private void SetVerticalFromScrollbar(float value)
        {
            SetNormalizedPosition(value, 1);
        }

        private void SetScrollbarListeners(bool add)
        {
            if (m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalFromScrollbar);
                if (add)
                {
                    m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalFromScrollbar);
                }
            }
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalFromScrollbar);
                if (add)
                {
                    m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalFromScrollbar);
                }
            }
        }

        // The scrollbars show the part of the content in view and follow the position.
        private void UpdateScrollbars()
        {
            if (m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.size = content == null || content.rect.width <= 0f ? 1f : Mathf.Clamp01(viewRect.rect.width / content.rect.width);
                m_HorizontalScrollbar.SetValueWithoutNotify(m_NormalizedPosition.x);
            }
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.size = content == null || content.rect.height <= 0f ? 1f : Mathf.Clamp01(viewRect.rect.height / content.rect.height);
                m_VerticalScrollbar.SetValueWithoutNotify(m_NormalizedPosition.y);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetScrollbarListeners(true);
            UpdateScrollbars();
        }

        protected override void OnDisable()
        {
            SetScrollbarListeners(false);
            base.OnDisable();
        }

        /// <summary>
        /// Only the scrollbars are refreshed in this stub; Unity's LateUpdate also runs inertia and
        /// the elastic spring-back, moves the content and raises onValueChanged.
        /// </summary>
        protected virtual void LateUpdate()
        {
            UpdateScrollbars();
        }

        // A scroll wheel step moves the content by scrollSensitivity units, as a share of the hidden length
        // (held inside the ends unless the movement is unrestricted: an elastic one springs back at once).
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive())
            {
                return;
            }
            Vector2 delta = data.scrollDelta;
            if (vertical && !horizontal && Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            {
                delta.y = delta.x;
            }
            if (horizontal && !vertical && Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
            {
                delta.x = delta.y;
            }
            Vector2 position = m_NormalizedPosition;
            if (horizontal && HiddenLength(0) > 0f)
            {
                position.x -= delta.x * scrollSensitivity / HiddenLength(0);
            }
            if (vertical && HiddenLength(1) > 0f)
            {
                position.y += delta.y * scrollSensitivity / HiddenLength(1);
            }
            if (movementType != MovementType.Unrestricted)
            {
                position = new Vector2(Mathf.Clamp01(position.x), Mathf.Clamp01(position.y));
            }
            SetNormalizedPosition(position.x, 0);
            SetNormalizedPosition(position.y, 1);
        }
    }
}
