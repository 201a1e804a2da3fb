// Part of the stand-in for the Unity engine: GameObject, the holder of components (always one Transform first).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal int m_SceneHandle;
        internal bool m_IsPrefab;
        private string m_Tag = "Untagged";
        private int m_Layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                {
                    AddComponent(type);
                }
            }
        }

        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            m_SceneHandle = SceneManager.HandleForNewObjects;
            Runtime.Register(this);
            m_Transform = (Transform)Runtime.CreateComponent(rectTransform ? typeof(RectTransform) : typeof(Transform), this);
            m_Components.Add(m_Transform);
            Runtime.ComponentAdded(m_Transform);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        // Component queries of Unity see a prefab asset's objects as active when they and their parents are active
        // themselves (the game looks up the components of its prefabs), though a prefab never wakes.
        internal bool activeForQueries
        {
            get
            {
                for (GameObject go = this; ; )
                {
                    if (!go.m_ActiveSelf)
                    {
                        return false;
                    }
                    Transform parent = go.m_Transform.m_Parent;
                    if ((object)parent == null)
                    {
                        return true;
                    }
                    go = parent.m_GameObject;
                }
            }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (GameObject go = this; ; )
                {
                    if (!go.m_ActiveSelf || go.m_IsPrefab)
                    {
                        return false;
                    }
                    Transform parent = go.m_Transform.m_Parent;
                    if ((object)parent == null)
                    {
                        return true;
                    }
                    go = parent.m_GameObject;
                }
            }
        }

        public void SetActive(bool value)
        {
            // On a destroyed object this call silently does nothing here, whereas Unity throws a
            // MissingReferenceException.
            if (m_ActiveSelf == value || isDestroyed)
            {
                return;
            }
            m_ActiveSelf = value;
            Runtime.UpdateActivation(this);
        }

        public string tag
        {
            get { return m_Tag; }
            // Any string is stored here, including a tag that is not defined in the project,
            // unlike Unity, which throws a UnityException when the tag is not defined.
            set { m_Tag = value; }
        }

        public bool CompareTag(string tag)
        {
            // This is a plain string comparison, so an undefined tag just gives false here; Unity
            // also logs an error that the tag is not defined.
            return m_Tag == tag;
        }

        public int layer
        {
            get { return m_Layer; }
            // Any value is stored here, unlike Unity, which accepts only layers 0 to 31 and logs
            // an error for others.
            set { m_Layer = value; }
        }

        public bool isStatic { get; set; }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return AddComponent(typeof(T)) as T;
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (componentType == typeof(Transform))
            {
                return null;
            }
            if (componentType == typeof(RectTransform))
            {
                return m_Transform as RectTransform ?? m_Transform.ReplaceWithRectTransform();
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true))
            {
                foreach (Component existing in m_Components)
                {
                    if (existing.GetType() == componentType)
                    {
                        Debug.LogError("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                        return null;
                    }
                }
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type named by each RequireComponent (m_Type0) is checked and
                // added here; Unity also adds the second and third types the attribute can name.
                if (GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            Component component = Runtime.CreateComponent(componentType, this);
            if ((object)component == null)
            {
                return null;
            }
            SerializationRules.FillDefaults(component);
            m_Components.Add(component);
            Runtime.ComponentAdded(component);
            return component;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in m_Components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_Components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            AddComponentsOf(this, results);
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component component in m_Components)
            {
                if (type.IsInstanceOfType(component))
                {
                    list.Add(component);
                }
            }
            return list.ToArray();
        }

        private static void AddComponentsOf<T>(GameObject go, List<T> results)
        {
            foreach (Component component in go.m_Components)
            {
                if (component is T)
                {
                    results.Add((T)(object)component);
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject go in Runtime.Subtree(this))
            {
                if (includeInactive || go.activeForQueries)
                {
                    T component = go.GetComponent<T>();
                    if (component != null)
                    {
                        return component;
                    }
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (GameObject go in Runtime.Subtree(this))
            {
                if (includeInactive || go.activeForQueries)
                {
                    AddComponentsOf(go, results);
                }
            }
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> list = new List<Component>();
            foreach (GameObject go in Runtime.Subtree(this))
            {
                if (includeInactive || go.activeForQueries)
                {
                    list.AddRange(go.GetComponents(type));
                }
            }
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
            {
                if (includeInactive || t.m_GameObject.activeForQueries)
                {
                    T component = t.m_GameObject.GetComponent<T>();
                    if (component != null)
                    {
                        return component;
                    }
                }
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
            {
                if (includeInactive || t.m_GameObject.activeForQueries)
                {
                    AddComponentsOf(t.m_GameObject, list);
                }
            }
            return list.ToArray();
        }

        // ---- messages ----

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null);
        }

        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (Component component in m_Components.ToArray())
            {
                if (!(component is MonoBehaviour))
                {
                    continue;
                }
                MethodInfo method = Messages.FindByName(component.GetType(), methodName, value, true);
                if (method != null)
                {
                    received = true;
                    Runtime.Call(component, method, method.GetParameters().Length == 1 ? new[] { value } : new object[0]);
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // ---- finding ----

        public static GameObject Find(string name)
        {
            if (name.IndexOf('/') >= 0)
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in Runtime.gameObjects)
                {
                    if (!go.isDestroyed && (object)go.m_Transform.m_Parent == null && go.name == rootName && go.activeInHierarchy)
                    {
                        Transform found = slash < 0 ? go.m_Transform : go.m_Transform.Find(path.Substring(slash + 1));
                        if ((object)found != null && found.m_GameObject.activeInHierarchy)
                        {
                            return found.m_GameObject;
                        }
                    }
                }
                return null;
            }
            foreach (GameObject go in Runtime.gameObjects)
            {
                if (!go.isDestroyed && go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in Runtime.gameObjects)
            {
                // An undefined tag simply finds nothing here, unlike Unity, which throws a
                // UnityException for a tag that is not defined.
                if (!go.isDestroyed && go.m_Tag == tag && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }
    }
}
