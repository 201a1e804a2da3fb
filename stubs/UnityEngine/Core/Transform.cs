// Part of the stand-in for the Unity engine: Transform, the hierarchy and the local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        // world values, computed when asked after a change here or above
        private bool m_WorldDirty = true;
        private bool m_InverseDirty = true;
        private Matrix4x4 m_LocalToWorld;
        private Matrix4x4 m_WorldToLocal;
        private Quaternion m_WorldRotation;

        protected Transform()
        {
        }

        public bool hasChanged { get; set; } = true;

        // a change of the local values moves this transform and everything below it
        internal void Changed()
        {
            m_WorldDirty = m_InverseDirty = true;
            hasChanged = true;
            for (int i = 0; i < m_Children.Count; i++)
            {
                m_Children[i].Changed();
            }
        }

        private void UpdateWorld()
        {
            if (!m_WorldDirty)
            {
                return;
            }
            Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
            if ((object)m_Parent == null)
            {
                m_LocalToWorld = local;
                m_WorldRotation = m_LocalRotation;
            }
            else
            {
                m_Parent.UpdateWorld();
                m_LocalToWorld = m_Parent.m_LocalToWorld * local;
                m_WorldRotation = m_Parent.m_WorldRotation * m_LocalRotation;
            }
            m_WorldDirty = false;
        }

        // ---- local and world values ----

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; Changed(); }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; Changed(); }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; Changed(); }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get
            {
                if ((object)m_Parent == null)
                {
                    return m_LocalPosition;
                }
                UpdateWorld();
                return new Vector3(m_LocalToWorld.m03, m_LocalToWorld.m13, m_LocalToWorld.m23);
            }
            set { localPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get
            {
                if ((object)m_Parent == null)
                {
                    return m_LocalRotation;
                }
                UpdateWorld();
                return m_WorldRotation;
            }
            set { localRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        // the scale of the world matrix with the rotation taken out
        public Vector3 lossyScale
        {
            get
            {
                if ((object)m_Parent == null)
                {
                    return m_LocalScale;
                }
                Matrix4x4 m = Matrix4x4.Rotate(Quaternion.Inverse(rotation)) * localToWorldMatrix;
                return new Vector3(m.m00, m.m11, m.m22);
            }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            if ((object)m_Parent == null)
            {
                m_LocalPosition = position;
                m_LocalRotation = rotation;
            }
            else
            {
                m_LocalPosition = m_Parent.InverseTransformPoint(position);
                m_LocalRotation = Quaternion.Inverse(m_Parent.rotation) * rotation;
            }
            Changed();
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                UpdateWorld();
                return m_LocalToWorld;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                UpdateWorld();
                if (m_InverseDirty)
                {
                    m_WorldToLocal = m_LocalToWorld.inverse;
                    m_InverseDirty = false;
                }
                return m_WorldToLocal;
            }
        }

        // ---- conversions between local and world space ----

        public Vector3 TransformPoint(Vector3 position)
        {
            return localToWorldMatrix.MultiplyPoint3x4(position);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 local = (object)m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
            return DivideByScale(Quaternion.Inverse(m_LocalRotation) * (local - m_LocalPosition));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            return localToWorldMatrix.MultiplyVector(vector);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 local = (object)m_Parent == null ? vector : m_Parent.InverseTransformVector(vector);
            return DivideByScale(Quaternion.Inverse(m_LocalRotation) * local);
        }

        private Vector3 DivideByScale(Vector3 v)
        {
            return new Vector3(m_LocalScale.x != 0f ? v.x / m_LocalScale.x : 0f,
                m_LocalScale.y != 0f ? v.y / m_LocalScale.y : 0f,
                m_LocalScale.z != 0f ? v.z / m_LocalScale.z : 0f);
        }

        // ---- movement ----

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(float x, float y, float z, Space relativeTo = Space.Self)
        {
            Translate(new Vector3(x, y, z), relativeTo);
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion eulerRotation = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = m_LocalRotation * eulerRotation;
            }
            else
            {
                rotation = eulerRotation * rotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            RotateAroundWorldAxis(relativeTo == Space.Self ? TransformDirection(axis) : axis, angle);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            RotateAroundWorldAxis(axis, angle);
        }

        private void RotateAroundWorldAxis(Vector3 axis, float angle)
        {
            rotation = Quaternion.AngleAxis(angle, axis.normalized) * rotation;
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return m_Parent; }
            // Setting parent on a RectTransform logs no warning here. Unity warns that SetParent
            // with worldPositionStays set to false should be used instead.
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if ((object)parent == (object)m_Parent)
            {
                return;
            }
            if ((object)parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("Cannot make '" + name + "' a child of one of its own children.");
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = m_GameObject.activeInHierarchy;
            Transform oldParent = m_Parent;
            if ((object)oldParent != null)
            {
                m_GameObject.m_SceneHandle = root.m_GameObject.m_SceneHandle;
                oldParent.m_Children.Remove(this);
            }
            m_Parent = parent;
            if ((object)parent != null)
            {
                parent.m_Children.Add(this);
            }
            if (worldPositionStays)
            {
                if ((object)parent == null)
                {
                    m_LocalPosition = worldPosition;
                    m_LocalRotation = worldRotation;
                    m_LocalScale = worldScale;
                }
                else
                {
                    m_LocalPosition = parent.InverseTransformPoint(worldPosition);
                    m_LocalRotation = Quaternion.Inverse(parent.rotation) * worldRotation;
                    Vector3 parentScale = parent.lossyScale;
                    m_LocalScale = new Vector3(parentScale.x != 0f ? worldScale.x / parentScale.x : 0f,
                        parentScale.y != 0f ? worldScale.y / parentScale.y : 0f,
                        parentScale.z != 0f ? worldScale.z / parentScale.z : 0f);
                }
            }
            Changed();
            if (wasActive != m_GameObject.activeInHierarchy)
            {
                Runtime.UpdateActivation(m_GameObject);
            }
            Runtime.SendChildrenChanged(oldParent);
            Runtime.SendChildrenChanged(parent);
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws the list's ArgumentOutOfRangeException here. Unity
            // throws a UnityException that reports the child as out of bounds.
            return m_Children[index];
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while ((object)t.m_Parent != null)
                {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; (object)t != null; t = t.m_Parent)
            {
                if ((object)t == (object)parent)
                {
                    return true;
                }
            }
            return false;
        }

        // a child by name, or a path of names split by '/'
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if ((object)next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public int GetSiblingIndex()
        {
            if ((object)m_Parent != null)
            {
                return m_Parent.m_Children.IndexOf(this);
            }
            int index = 0;
            foreach (GameObject go in Runtime.gameObjects)
            {
                if ((object)go == m_GameObject)
                {
                    return index;
                }
                if (!go.isDestroyed && (object)go.m_Transform.m_Parent == null && go.m_SceneHandle == m_GameObject.m_SceneHandle)
                {
                    index++;
                }
            }
            return index;
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, and no children-changed message is sent.
            // Unity moves a root object to the given place among the scene's root objects.
            if ((object)m_Parent == null)
            {
                return;
            }
            List<Transform> siblings = m_Parent.m_Children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
            Runtime.SendChildrenChanged(m_Parent);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        // foreach walks the children by index, as Unity's enumerator does
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                yield return m_Children[i];
            }
        }

        // ---- engine internals ----

        internal virtual void CopyLocalValuesFrom(Transform source)
        {
            m_LocalPosition = source.m_LocalPosition;
            m_LocalRotation = source.m_LocalRotation;
            m_LocalScale = source.m_LocalScale;
            Changed();
        }

        // AddComponent<RectTransform>: the Transform is replaced in place by a RectTransform
        internal RectTransform ReplaceWithRectTransform()
        {
            GameObject go = m_GameObject;
            RectTransform rect = (RectTransform)Runtime.CreateComponent(typeof(RectTransform), go);
            rect.CopyLocalValuesFrom(this);
            rect.m_Parent = m_Parent;
            if ((object)m_Parent != null)
            {
                m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = rect;
            }
            foreach (Transform child in m_Children)
            {
                child.m_Parent = rect;
                rect.m_Children.Add(child);
            }
            m_Children.Clear();
            go.m_Components[0] = rect;
            go.m_Transform = rect;
            rect.awoken = awoken;
            isDestroyed = true;
            rect.Changed();
            return rect;
        }
    }
}
