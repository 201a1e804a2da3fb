// Part of the stand-in for Unity's uGUI / TextMeshPro / EventSystems.
// The auto layout's interfaces and values, LayoutElement, ContentSizeFitter and LayoutRebuilder, which lays
// a rect transform's subtree out when asked, as Unity's does (Unity's automatic rebuild at the canvas
// update does not run).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset()
        {
        }

        public int horizontal
        {
            get { return left + right; }
        }

        public int vertical
        {
            get { return top + bottom; }
        }
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController
    {
    }

    public interface ILayoutSelfController : ILayoutController
    {
    }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;
        [SerializeField] private float m_FlexibleWidth = -1f;
        [SerializeField] private float m_FlexibleHeight = -1f;
        [SerializeField] private int m_LayoutPriority = 1;

        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } }
        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
        public virtual float flexibleWidth { get { return m_FlexibleWidth; } }
        public virtual float flexibleHeight { get { return m_FlexibleHeight; } }
        public virtual int layoutPriority { get { return m_LayoutPriority; } }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis)
        {
            return GetLayoutProperty(rect, e => axis == 0 ? e.minWidth : e.minHeight, 0f);
        }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            return Mathf.Max(GetMinSize(rect, axis), GetLayoutProperty(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight, 0f));
        }

        public static float GetFlexibleSize(RectTransform rect, int axis)
        {
            return GetLayoutProperty(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight, 0f);
        }

        // Of the enabled layout elements of the object, the highest priority that gives a value (>= 0)
        // wins; among equal priorities the largest value.
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null)
            {
                return 0f;
            }
            float value = defaultValue;
            int maxPriority = int.MinValue;
            foreach (ILayoutElement element in LayoutRebuilder.Enabled<ILayoutElement>(rect))
            {
                int priority = element.layoutPriority;
                float prop = property(element);
                if (priority < maxPriority || prop < 0f)
                {
                    continue;
                }
                if (priority > maxPriority)
                {
                    value = prop;
                    maxPriority = priority;
                }
                else if (prop > value)
                {
                    value = prop;
                }
            }
            return value;
        }
    }

    public static class LayoutRebuilder
    {
        // The enabled components of the object that are T.
        internal static List<T> Enabled<T>(Component target) where T : class
        {
            List<T> result = new List<T>();
            foreach (Component component in target.GetComponents<Component>())
            {
                Behaviour behaviour = component as Behaviour;
                if (component is T && (behaviour == null || behaviour.isActiveAndEnabled))
                {
                    result.Add(component as T);
                }
            }
            return result;
        }

        // Sizes are computed from the leaves up, then set from the root down; widths first, then heights.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            PerformLayoutCalculation(layoutRoot, e => e.CalculateLayoutInputHorizontal());
            PerformLayoutControl(layoutRoot, c => c.SetLayoutHorizontal());
            PerformLayoutCalculation(layoutRoot, e => e.CalculateLayoutInputVertical());
            PerformLayoutControl(layoutRoot, c => c.SetLayoutVertical());
        }

        private static void PerformLayoutCalculation(RectTransform rect, Action<ILayoutElement> action)
        {
            if (rect == null)
            {
                return;
            }
            List<ILayoutElement> elements = Enabled<ILayoutElement>(rect);
            // Unity goes into the children when the object has any ILayoutGroup component, but
            // this stub asks only for a LayoutGroup. A group that merely implements ILayoutGroup,
            // on an object with no enabled layout element, therefore stops the descent here and
            // not in Unity.
            if (elements.Count == 0 && rect.GetComponent<LayoutGroup>() == null)
            {
                return;
            }
            for (int i = 0; i < rect.childCount; i++)
            {
                PerformLayoutCalculation(rect.GetChild(i) as RectTransform, action);
            }
            foreach (ILayoutElement element in elements)
            {
                action(element);
            }
        }

        private static void PerformLayoutControl(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null)
            {
                return;
            }
            List<ILayoutController> controllers = Enabled<ILayoutController>(rect);
            if (controllers.Count == 0)
            {
                return;
            }
            foreach (ILayoutController controller in controllers)
            {
                if (controller is ILayoutSelfController)
                {
                    action(controller);
                }
            }
            foreach (ILayoutController controller in controllers)
            {
                if (!(controller is ILayoutSelfController))
                {
                    action(controller);
                }
            }
            for (int i = 0; i < rect.childCount; i++)
            {
                PerformLayoutControl(rect.GetChild(i) as RectTransform, action);
            }
        }

        // RectTransform placement within the parent's rect, as the driven layout sets it.
        internal static void SetInsetAndSizeFromParentEdge(RectTransform rect, int axis, bool fromEnd, float inset, float size)
        {
            Vector2 anchorMin = rect.anchorMin;
            Vector2 anchorMax = rect.anchorMax;
            Vector2 sizeDelta = rect.sizeDelta;
            Vector2 anchoredPosition = rect.anchoredPosition;
            anchorMin[axis] = fromEnd ? 1f : 0f;
            anchorMax[axis] = fromEnd ? 1f : 0f;
            sizeDelta[axis] = size;
            anchoredPosition[axis] = fromEnd ? -inset - size * (1f - rect.pivot[axis]) : inset + size * rect.pivot[axis];
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.sizeDelta = sizeDelta;
            rect.anchoredPosition = anchoredPosition;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get { return m_HorizontalFit; } }
        public FitMode verticalFit { get { return m_VerticalFit; } }

        private void HandleSelfFittingAlongAxis(int axis)
        {
            FitMode fitting = axis == 0 ? horizontalFit : verticalFit;
            RectTransform rect = (RectTransform)transform;
            if (fitting == FitMode.MinSize)
            {
                rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutUtility.GetMinSize(rect, axis));
            }
            else if (fitting == FitMode.PreferredSize)
            {
                rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutUtility.GetPreferredSize(rect, axis));
            }
        }

        public virtual void SetLayoutHorizontal()
        {
            HandleSelfFittingAlongAxis(0);
        }

        public virtual void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1);
        }
    }
}
