// Part of the stand-in for the Unity engine: the engine's object registry and life cycle (internal, not Unity API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal static class Runtime
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        private static readonly List<Component> updatables = new List<Component>();
        private static List<Component> pendingStarts = new List<Component>();
        private static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
        private static readonly List<GameObject> asleep = new List<GameObject>();
        private static int suspendDepth;
        private static bool compactNeeded;

        internal static Thread mainThread = Thread.CurrentThread;
        internal static bool quitRequested;

        // the GameObject a component being constructed belongs to (read by Component's constructor)
        [ThreadStatic] internal static GameObject constructingOwner;

        internal static bool IsMainThread
        {
            get { return Thread.CurrentThread == mainThread; }
        }

        // ---- calls into scripts: an exception is logged, as Unity does, and the loop goes on ----

        internal static object Call(object target, MethodInfo method, params object[] args)
        {
            try
            {
                return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
                return null;
            }
        }

        // ---- creation ----

        internal static Component CreateComponent(Type type, GameObject owner)
        {
            GameObject previous = constructingOwner;
            constructingOwner = owner;
            try
            {
                Component component = (Component)Activator.CreateInstance(type, true);
                component.m_GameObject = owner;
                return component;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            finally
            {
                constructingOwner = previous;
            }
        }

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        // a component was added: it wakes now if its object is active (or when the current load/clone ends)
        internal static void ComponentAdded(Component component)
        {
            GameObject go = component.m_GameObject;
            if (suspendDepth > 0)
            {
                if (asleep.Count == 0 || (object)asleep[asleep.Count - 1] != go)
                {
                    asleep.Add(go);
                }
                return;
            }
            if (go.activeInHierarchy)
            {
                Activate(component);
            }
        }

        // scene loads and Instantiate create every object first and wake them afterwards, as Unity does
        internal static void Suspend()
        {
            suspendDepth++;
        }

        internal static void Resume()
        {
            if (--suspendDepth > 0)
            {
                return;
            }
            GameObject[] sleeping = asleep.ToArray();
            asleep.Clear();
            foreach (GameObject go in sleeping)
            {
                if (!go.isDestroyed && go.activeInHierarchy)
                {
                    foreach (Component component in go.m_Components.ToArray())
                    {
                        if (go.activeInHierarchy)
                        {
                            Activate(component);
                        }
                    }
                }
            }
        }

        // ---- activation ----

        internal static bool IsActiveAndEnabled(Component component)
        {
            Behaviour behaviour = component as Behaviour;
            return ((object)behaviour == null || behaviour.m_Enabled) && component.m_GameObject.activeInHierarchy;
        }

        // Awake once, then OnEnable if enabled
        internal static void Activate(Component component)
        {
            if (component.isDestroyed || component.destroying)
            {
                return;
            }
            Messages messages = component.Messages;
            if (!component.awoken)
            {
                if (suspendDepth > 0)
                {
                    ComponentAdded(component);
                    return;
                }
                component.awoken = true;
                if (messages.awake != null)
                {
                    Call(component, messages.awake);
                }
                if (messages.start != null || messages.HasUpdates)
                {
                    pendingStarts.Add(component);
                }
                if (component.isDestroyed || component.destroying || !component.m_GameObject.activeInHierarchy)
                {
                    return;
                }
            }
            Behaviour behaviour = component as Behaviour;
            if (((object)behaviour == null || behaviour.m_Enabled) && !component.enableNotified)
            {
                component.enableNotified = true;
                if (messages.onEnable != null)
                {
                    Call(component, messages.onEnable);
                }
            }
        }

        internal static void Disable(Component component)
        {
            if (!component.enableNotified)
            {
                return;
            }
            component.enableNotified = false;
            Messages messages = component.Messages;
            if (messages.onDisable != null)
            {
                Call(component, messages.onDisable);
            }
        }

        // the active state of go (and so of its subtree) may have changed
        internal static void UpdateActivation(GameObject go)
        {
            foreach (GameObject g in Subtree(go))
            {
                foreach (Component component in g.m_Components.ToArray())
                {
                    if (g.isDestroyed)
                    {
                        break;
                    }
                    if (g.activeInHierarchy)
                    {
                        Activate(component);
                    }
                    else
                    {
                        Disable(component);
                        MonoBehaviour behaviour = component as MonoBehaviour;
                        if ((object)behaviour != null)
                        {
                            behaviour.StopAllCoroutines();
                        }
                    }
                }
            }
        }

        internal static List<GameObject> Subtree(GameObject go)
        {
            List<GameObject> list = new List<GameObject>();
            AddSubtree(go.transform, list);
            return list;
        }

        private static void AddSubtree(Transform t, List<GameObject> list)
        {
            list.Add(t.m_GameObject);
            for (int i = 0; i < t.m_Children.Count; i++)
            {
                AddSubtree(t.m_Children[i], list);
            }
        }

        internal static void SendChildrenChanged(Transform parent)
        {
            if ((object)parent == null || parent.isDestroyed || !parent.m_GameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component component in parent.m_GameObject.m_Components.ToArray())
            {
                MethodInfo method = component.Messages.onTransformChildrenChanged;
                if (method != null && component.awoken && IsActiveAndEnabled(component))
                {
                    Call(component, method);
                }
            }
        }

        // ---- the frame's script calls ----

        internal static void RunPendingStarts()
        {
            while (pendingStarts.Count > 0)
            {
                List<Component> batch = pendingStarts;
                pendingStarts = new List<Component>();
                List<Component> waiting = new List<Component>();
                bool started = false;
                foreach (Component component in batch)
                {
                    if (component.isDestroyed || component.destroying)
                    {
                        continue;
                    }
                    if (!IsActiveAndEnabled(component))
                    {
                        waiting.Add(component);
                        continue;
                    }
                    started = true;
                    Messages messages = component.Messages;
                    if (messages.HasUpdates)
                    {
                        updatables.Add(component);
                    }
                    if (messages.start != null)
                    {
                        IEnumerator routine = Call(component, messages.start) as IEnumerator;
                        MonoBehaviour behaviour = component as MonoBehaviour;
                        if (routine != null && (object)behaviour != null)
                        {
                            behaviour.StartCoroutine(routine);
                        }
                    }
                }
                pendingStarts.InsertRange(0, waiting);
                if (!started)
                {
                    break;
                }
            }
        }

        internal const int FixedUpdatePhase = 0, UpdatePhase = 1, LateUpdatePhase = 2, GUIPhase = 3;

        internal static void RunUpdates(int phase)
        {
            int count = updatables.Count;
            for (int i = 0; i < count; i++)
            {
                Component component = updatables[i];
                if (component.isDestroyed || component.destroying)
                {
                    continue;
                }
                Messages messages = component.Messages;
                MethodInfo method = phase == FixedUpdatePhase ? messages.fixedUpdate : phase == UpdatePhase ? messages.update
                    : phase == LateUpdatePhase ? messages.lateUpdate : messages.onGUI;
                // OnGUI runs once a frame here, in GUIPhase. Unity calls OnGUI several times a
                // frame, once for each GUI event, with at least a layout and a repaint pass.
                if (method != null && IsActiveAndEnabled(component))
                {
                    Call(component, method);
                }
            }
        }

        internal static void SendApplicationQuit()
        {
            foreach (Object target in AllScriptObjects())
            {
                Component component = target as Component;
                if (((object)component == null || component.awoken) && !target.isDestroyed)
                {
                    MethodInfo method = Messages.For(target.GetType()).onApplicationQuit;
                    if (method != null)
                    {
                        Call(target, method);
                    }
                }
            }
        }

        private static List<Object> AllScriptObjects()
        {
            List<Object> list = new List<Object>();
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.isDestroyed)
                {
                    list.AddRange(go.m_Components);
                }
            }
            list.AddRange(scriptableObjects);
            return list;
        }

        // ---- destruction ----

        internal static void DestroyLater(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + Math.Max(0f, delay)));
        }

        internal static void RunPendingDestroys()
        {
            if (pendingDestroys.Count > 0)
            {
                List<Object> due = new List<Object>();
                pendingDestroys.RemoveAll(entry =>
                {
                    if (entry.Value > Time.s_Time)
                    {
                        return false;
                    }
                    due.Add(entry.Key);
                    return true;
                });
                foreach (Object obj in due)
                {
                    DestroyNow(obj);
                }
            }
            if (compactNeeded)
            {
                compactNeeded = false;
                gameObjects.RemoveAll(go => go.isDestroyed);
                updatables.RemoveAll(c => c.isDestroyed);
                Coroutine.Compact();
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.isDestroyed || obj.destroying)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            ScriptableObject scriptable = obj as ScriptableObject;
            if ((object)go != null)
            {
                DestroyGameObject(go);
            }
            else if ((object)component != null)
            {
                if (component is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject '" + component.name + "' instead.");
                    return;
                }
                // The component is removed even when another component on the same GameObject
                // requires it. Unity refuses to remove a component that a RequireComponent
                // attribute depends on and logs an error instead.
                DestroyComponent(component);
                component.m_GameObject.m_Components.Remove(component);
            }
            else if ((object)scriptable != null)
            {
                scriptable.destroying = true;
                Messages messages = Messages.For(scriptable.GetType());
                if (scriptable.enableNotified && messages.onDisable != null)
                {
                    Call(scriptable, messages.onDisable);
                }
                if (messages.onDestroy != null)
                {
                    Call(scriptable, messages.onDestroy);
                }
                scriptableObjects.Remove(scriptable);
            }
            obj.isDestroyed = true;
            compactNeeded = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> subtree = Subtree(go);
            foreach (GameObject g in subtree)
            {
                g.destroying = true;
            }
            foreach (GameObject g in subtree)
            {
                foreach (Component component in g.m_Components.ToArray())
                {
                    Disable(component);
                }
            }
            foreach (GameObject g in subtree)
            {
                foreach (Component component in g.m_Components.ToArray())
                {
                    DestroyComponent(component);
                }
            }
            Transform parent = go.transform.m_Parent;
            if ((object)parent != null)
            {
                parent.m_Children.Remove(go.transform);
                SendChildrenChanged(parent);
            }
            foreach (GameObject g in subtree)
            {
                g.isDestroyed = true;
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component.isDestroyed)
            {
                return;
            }
            component.destroying = true;
            Disable(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if ((object)behaviour != null)
            {
                behaviour.StopAllCoroutines();
                behaviour.CancelInvoke();
            }
            MethodInfo onDestroy = component.Messages.onDestroy;
            if (component.awoken && onDestroy != null)
            {
                Call(component, onDestroy);
            }
            component.isDestroyed = true;
        }

        // ---- finding ----

        // live objects of a type; Resources.FindObjectsOfTypeAll also answers inactive objects and prefabs
        internal static List<Object> FindObjects(Type type, bool includeInactive, bool firstOnly)
        {
            List<Object> found = new List<Object>();
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
            {
                foreach (ScriptableObject scriptable in scriptableObjects)
                {
                    if (type.IsInstanceOfType(scriptable) && !scriptable.isDestroyed)
                    {
                        found.Add(scriptable);
                        if (firstOnly)
                        {
                            return found;
                        }
                    }
                }
            }
            bool wantGameObjects = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in gameObjects)
            {
                if (go.isDestroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (wantGameObjects)
                {
                    found.Add(go);
                }
                foreach (Component component in go.m_Components)
                {
                    if (type.IsInstanceOfType(component))
                    {
                        found.Add(component);
                    }
                }
                if (firstOnly && found.Count > 0)
                {
                    return found;
                }
            }
            return found;
        }

        // ---- reset (tests) ----

        internal static void DestroyEverything()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if ((object)go.transform.m_Parent == null)
                {
                    DestroyNow(go);
                }
            }
            foreach (ScriptableObject scriptable in scriptableObjects.ToArray())
            {
                DestroyNow(scriptable);
            }
            gameObjects.Clear();
            scriptableObjects.Clear();
            updatables.Clear();
            pendingStarts.Clear();
            pendingDestroys.Clear();
            asleep.Clear();
            suspendDepth = 0;
            compactNeeded = false;
            quitRequested = false;
            mainThread = Thread.CurrentThread;
        }
    }
}
