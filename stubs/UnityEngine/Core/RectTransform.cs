// Part of the stand-in for the Unity engine: RectTransform, a Transform with the rect fields of the UI layout.
namespace UnityEngine
{
    // No layout pass: the rect is computed from sizeDelta, the anchors and the parent's rect; the pivot sits at localPosition.
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        private RectTransform() { }

        private Vector2 ParentSize
        {
            get
            {
                RectTransform parentRect = m_Parent as RectTransform;
                return (object)parentRect == null ? Vector2.zero : parentRect.rect.size;
            }
        }

        // where the anchors put the pivot in the parent's space (anchoredPosition is measured from here)
        private Vector2 AnchorReference
        {
            get
            {
                RectTransform parentRect = m_Parent as RectTransform;
                if ((object)parentRect == null)
                {
                    return Vector2.zero;
                }
                Rect r = parentRect.rect;
                return new Vector2(r.x + r.width * Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                    r.y + r.height * Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 parentSize = ParentSize;
                float width = m_SizeDelta.x + parentSize.x * (m_AnchorMax.x - m_AnchorMin.x);
                float height = m_SizeDelta.y + parentSize.y * (m_AnchorMax.y - m_AnchorMin.y);
                return new Rect(-m_Pivot.x * width, -m_Pivot.y * height, width, height);
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 reference = AnchorReference;
                return new Vector2(m_LocalPosition.x - reference.x, m_LocalPosition.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference;
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, m_LocalPosition.z);
            }
        }

        // anchors and pivot keep anchoredPosition, as in Unity
        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { Vector2 kept = anchoredPosition; m_AnchorMin = value; anchoredPosition = kept; }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { Vector2 kept = anchoredPosition; m_AnchorMax = value; anchoredPosition = kept; }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { Vector2 kept = anchoredPosition; m_Pivot = value; anchoredPosition = kept; }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; hasChanged = true; }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 delta = m_SizeDelta;
            delta[i] = size - ParentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = delta;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            // A null array or one with fewer than four elements throws here (this covers
            // GetWorldCorners too); Unity instead logs an error and returns without filling
            // anything.
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        // no layout pass runs in the stand-in: the rect is always computed from the current values
        public void ForceUpdateRectTransforms()
        {
        }

        internal override void CopyLocalValuesFrom(Transform source)
        {
            base.CopyLocalValuesFrom(source);
            RectTransform rectSource = source as RectTransform;
            if ((object)rectSource != null)
            {
                m_AnchorMin = rectSource.m_AnchorMin;
                m_AnchorMax = rectSource.m_AnchorMax;
                m_SizeDelta = rectSource.m_SizeDelta;
                m_Pivot = rectSource.m_Pivot;
            }
        }
    }
}
