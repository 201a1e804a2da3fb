// Part of the stand-in for the Unity engine: Object.Instantiate's copy of a GameObject hierarchy, a ScriptableObject or an asset.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Component component = original as Component;
            GameObject sourceObject = (object)component != null ? component.m_GameObject : original as GameObject;
            if ((object)sourceObject != null)
            {
                return CloneGameObject(original, sourceObject, parent, worldSpace, hasPose, position, rotation);
            }
            ScriptableObject scriptable = original as ScriptableObject;
            if ((object)scriptable != null)
            {
                ScriptableObject copy = (ScriptableObject)SerializationRules.CreateInstance(original.GetType());
                SerializationRules.CopyFields(scriptable, copy, NewMap(scriptable, copy), 0);
                copy.name = original.name + "(Clone)";
                ScriptableObject.Wake(copy);
                return copy;
            }
            // an asset of the engine (material, mesh, texture, ...): its fields, collections copied
            Object asset = (Object)original.CloneMemberwise();
            foreach (System.Reflection.FieldInfo field in SerializationRules.Fields(asset.GetType()))
            {
                field.SetValue(asset, SerializationRules.CopyShallow(field.GetValue(asset), null));
            }
            asset.name = original.name + "(Clone)";
            return asset;
        }

        private static Dictionary<Object, Object> NewMap(Object source, Object copy)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            map[source] = copy;
            return map;
        }

        // every object and component is created first, then the fields are copied with references into the
        // hierarchy pointed at the copies, the copy is placed, and only then do Awake and OnEnable run
        private static Object CloneGameObject(Object original, GameObject source, Transform parent, bool worldSpace, bool hasPose, Vector3 position, Quaternion rotation)
        {
            Runtime.Suspend();
            try
            {
                Dictionary<Object, Object> map = NewMap(source, null);
                GameObject clone = CloneTree(source, map);
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Component && !(pair.Key is Transform))
                    {
                        SerializationRules.CopyFields(pair.Key, pair.Value, map, 0);
                    }
                }
                clone.name = source.name + "(Clone)";
                Transform t = clone.m_Transform;
                Transform sourceTransform = source.m_Transform;
                if (hasPose)
                {
                    if ((object)parent != null)
                    {
                        t.SetParent(parent, false);
                    }
                    t.SetPositionAndRotation(position, rotation);
                }
                else if ((object)parent != null && !worldSpace)
                {
                    t.SetParent(parent, false);
                }
                else
                {
                    t.m_LocalPosition = sourceTransform.position;
                    t.m_LocalRotation = sourceTransform.rotation;
                    t.m_LocalScale = sourceTransform.lossyScale;
                    t.Changed();
                    if ((object)parent != null)
                    {
                        t.SetParent(parent, true);
                    }
                }
                return map[original];
            }
            finally
            {
                Runtime.Resume();
            }
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, source.m_Transform is RectTransform);
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            go.isStatic = source.isStatic;
            go.hideFlags = source.hideFlags;
            go.m_Transform.CopyLocalValuesFrom(source.m_Transform);
            map[source] = go;
            map[source.m_Transform] = go.m_Transform;
            for (int i = 1; i < source.m_Components.Count; i++)
            {
                Component component = source.m_Components[i];
                if (component.isDestroyed)
                {
                    continue;
                }
                Component copy = Runtime.CreateComponent(component.GetType(), go);
                if ((object)copy == null)
                {
                    continue;
                }
                Behaviour behaviour = component as Behaviour;
                if ((object)behaviour != null)
                {
                    ((Behaviour)copy).m_Enabled = behaviour.m_Enabled;
                }
                copy.hideFlags = component.hideFlags;
                go.m_Components.Add(copy);
                Runtime.ComponentAdded(copy);
                map[component] = copy;
            }
            foreach (Transform child in source.m_Transform.m_Children)
            {
                Transform childCopy = CloneTree(child.m_GameObject, map).m_Transform;
                childCopy.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(childCopy);
                childCopy.Changed();
            }
            return go;
        }
    }
}
