// Part of the stand-in for the Unity engine: Unity's serialization rules and ISerializationCallbackReceiver.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    // Which fields Unity serializes, the defaults a new component gets, and the copy Instantiate makes.
    internal static class SerializationRules
    {
        private const int MaxDepth = 10;
        private static readonly Assembly engine = typeof(Object).Assembly;
        private static readonly Dictionary<Type, bool> serializableTypes = new Dictionary<Type, bool>();
        private static readonly Dictionary<Type, FieldInfo[]> fieldsOfType = new Dictionary<Type, FieldInfo[]>();
        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        // the instance fields of a type and its bases, down to the engine's core classes
        internal static FieldInfo[] Fields(Type type)
        {
            lock (fieldsOfType)
            {
                FieldInfo[] fields;
                if (!fieldsOfType.TryGetValue(type, out fields))
                {
                    List<FieldInfo> list = new List<FieldInfo>();
                    for (Type t = type; t != null && t != typeof(object) && !IsCoreClass(t); t = t.BaseType)
                    {
                        list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                    }
                    fields = list.ToArray();
                    fieldsOfType[type] = fields;
                }
                return fields;
            }
        }

        private static bool IsCoreClass(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject);
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        // copied as they are: values that hold no references
        private static bool IsPlain(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && t.Assembly == engine);
        }

        // the types Unity serializes: primitives, enums, strings, engine structs, Object references,
        // [Serializable] classes and structs of the scripts, and one-dimensional arrays and List<T> of these
        internal static bool IsSerializable(Type t)
        {
            lock (serializableTypes)
            {
                bool result;
                if (!serializableTypes.TryGetValue(t, out result))
                {
                    result = Decide(t);
                    serializableTypes[t] = result;
                }
                return result;
            }
        }

        private static bool Decide(Type t)
        {
            if (t == typeof(IntPtr) || t == typeof(UIntPtr) || t.IsPointer || t.IsByRef)
            {
                return false;
            }
            if (IsPlain(t) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray || IsList(t))
            {
                Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                return (!t.IsArray || t.GetArrayRank() == 1) && !element.IsArray && !IsList(element) && Decide(element);
            }
            if (t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)
                || t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal))
            {
                return false;
            }
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        // a field Unity serializes: public or [SerializeField], not [NonSerialized], not readonly, of a serializable type
        private static bool IsSerialized(FieldInfo field)
        {
            // Unity also serializes a field marked [SerializeReference], private ones too, and by
            // reference even when its declared type is an interface or abstract class; this check
            // looks only for public or [SerializeField], and IsSerializable turns down interface
            // and abstract types, so such a field counts as not serialized here.
            return !field.IsInitOnly && (field.Attributes & FieldAttributes.NotSerialized) == 0
                && (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && IsSerializable(field.FieldType);
        }

        internal static object CreateInstance(Type type)
        {
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (constructor == null)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
            try
            {
                return constructor.Invoke(null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        // ---- the defaults of a new component or scriptable object ----

        // null serialized fields of a [Serializable] class get a new instance, null arrays and lists an empty one
        internal static void FillDefaults(object target)
        {
            Fill(target, 0);
        }

        private static void Fill(object target, int depth)
        {
            foreach (FieldInfo field in Fields(target.GetType()))
            {
                Type t = field.FieldType;
                if (field.DeclaringType.Assembly == engine || IsPlain(t) || typeof(Object).IsAssignableFrom(t) || t.IsValueType || !IsSerialized(field))
                {
                    continue;
                }
                object value = field.GetValue(target);
                if (value == null)
                {
                    value = NewDefault(t, depth);
                    if (value != null)
                    {
                        field.SetValue(target, value);
                    }
                }
                else if (!t.IsArray && !IsList(t) && depth < MaxDepth)
                {
                    Fill(value, depth + 1);
                }
            }
        }

        private static object NewDefault(Type t, int depth)
        {
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            if (IsList(t))
            {
                return Activator.CreateInstance(t);
            }
            if (depth >= MaxDepth)
            {
                return null;
            }
            object instance = CreateInstance(t);
            Fill(instance, depth + 1);
            return instance;
        }

        // ---- the copy made by Instantiate ----

        // Scripts' fields are copied as Unity's clone does: every non-readonly field of a serializable type (private ones too),
        // [Serializable] classes, arrays and lists deep, Object references through the map of cloned objects.
        // The engine's own components copy all their fields, collections shallow. [NonSerialized] fields keep their new values.
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            ISerializationCallbackReceiver before = source as ISerializationCallbackReceiver;
            if (before != null)
            {
                try
                {
                    before.OnBeforeSerialize();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            foreach (FieldInfo field in Fields(source.GetType()))
            {
                Type t = field.FieldType;
                bool native = field.DeclaringType.Assembly == engine;
                if ((field.Attributes & FieldAttributes.NotSerialized) != 0 || (field.IsInitOnly && !native) || typeof(Delegate).IsAssignableFrom(t))
                {
                    continue;
                }
                object value = field.GetValue(source);
                if (IsSerializable(t))
                {
                    // only the fields Unity serializes come back from a null as a new instance or empty collection
                    field.SetValue(target, value == null && !native && !IsSerialized(field) ? null : CopyValue(value, t, map, depth));
                }
                else if (native)
                {
                    field.SetValue(target, CopyShallow(value, map));
                }
            }
            ISerializationCallbackReceiver after = target as ISerializationCallbackReceiver;
            if (after != null)
            {
                try
                {
                    after.OnAfterDeserialize();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static Object Remap(Object value, Dictionary<Object, Object> map)
        {
            Object mapped;
            return (object)value != null && map != null && map.TryGetValue(value, out mapped) ? mapped : value;
        }

        private static object CopyValue(object value, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                return Remap(value as Object, map);
            }
            if (IsPlain(t))
            {
                return value;
            }
            if (t.IsArray)
            {
                Type element = t.GetElementType();
                Array source = value as Array;
                if (source == null)
                {
                    return Array.CreateInstance(element, 0);
                }
                if (IsPlain(element))
                {
                    return source.Clone();
                }
                Array array = Array.CreateInstance(element, source.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(CopyValue(source.GetValue(i), element, map, depth), i);
                }
                return array;
            }
            if (IsList(t))
            {
                Type element = t.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(t);
                IList source = value as IList;
                if (source != null)
                {
                    foreach (object item in source)
                    {
                        list.Add(IsPlain(element) ? item : CopyValue(item, element, map, depth));
                    }
                }
                return list;
            }
            if (t.IsValueType)
            {
                // value is already a boxed copy: its references are copied in place
                CopyFields(value, value, map, depth + 1);
                return value;
            }
            if (depth >= MaxDepth)
            {
                return null;
            }
            object copy = CreateInstance(t);
            if (value != null)
            {
                CopyFields(value, copy, map, depth + 1);
            }
            else
            {
                Fill(copy, depth + 1);
            }
            return copy;
        }

        // collections and the engine's own helper objects get their own copy (Object references remapped); anything else is shared
        internal static object CopyShallow(object value, Dictionary<Object, Object> map)
        {
            return CopyShallow(value, map, 0);
        }

        private static object CopyShallow(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || value is Delegate)
            {
                return null;
            }
            Object unityObject = value as Object;
            if ((object)unityObject != null)
            {
                return Remap(unityObject, map);
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                if (!array.GetType().GetElementType().IsValueType && array.Rank == 1)
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        Object element = copy.GetValue(i) as Object;
                        if ((object)element != null)
                        {
                            copy.SetValue(Remap(element, map), i);
                        }
                    }
                }
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                if (definition == typeof(List<>))
                {
                    IList copy = (IList)Activator.CreateInstance(type);
                    foreach (object item in (IList)value)
                    {
                        copy.Add(item is Object ? Remap((Object)item, map) : item);
                    }
                    return copy;
                }
                if (definition == typeof(Dictionary<,>) || definition == typeof(HashSet<>))
                {
                    Type[] arguments = type.GetGenericArguments();
                    Type contents = definition == typeof(HashSet<>) ? typeof(IEnumerable<>).MakeGenericType(arguments) : typeof(IDictionary<,>).MakeGenericType(arguments);
                    Type comparer = typeof(IEqualityComparer<>).MakeGenericType(arguments[0]);
                    return type.GetConstructor(new[] { contents, comparer }).Invoke(new[] { value, type.GetProperty("Comparer").GetValue(value) });
                }
            }
            if (type.Assembly == engine && !type.IsValueType && depth < MaxDepth)
            {
                object copy = memberwiseClone.Invoke(value, null);
                foreach (FieldInfo field in Fields(type))
                {
                    field.SetValue(copy, CopyShallow(field.GetValue(copy), map, depth + 1));
                }
                return copy;
            }
            return value;
        }
    }
}
