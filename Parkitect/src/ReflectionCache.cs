using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Caches, per type, the attributes and the [Serialized] fields and properties that the Serializer needs,
/// so that reflection runs once per type and not once per saved object.
/// </summary>
public class ReflectionCache
{
    /// <summary>
    /// One entry per type, added on first request and never removed, so reflection runs once per
    /// type.
    /// </summary>
    private static readonly Dictionary<Type, TypeReflectionCache> typeCaches = new Dictionary<Type, TypeReflectionCache>();

    public static TypeReflectionCache getTypeCache(Type type)
    {
        TypeReflectionCache typeCache;
        if (!typeCaches.TryGetValue(type, out typeCache))
        {
            typeCache = new TypeReflectionCache(type);
            typeCaches.Add(type, typeCache);
        }

        return typeCache;
    }

    public class AttributeReflectionCache
    {
        private readonly MemberInfo memberInfo;
        private readonly Dictionary<Type, Attribute[]> attributes = new Dictionary<Type, Attribute[]>();

        public AttributeReflectionCache(MemberInfo memberInfo)
        {
            this.memberInfo = memberInfo;
        }

        /// <summary>
        /// The attributes of the given type (or derived from it), inherited ones included.
        /// </summary>
        public Attribute[] getCustomAttributes(Type attributeType)
        {
            Attribute[] result;
            // Results are cached per attribute type, empty arrays included, so a member without
            // the attribute is not reflected again.
            if (!attributes.TryGetValue(attributeType, out result))
            {
                result = Attribute.GetCustomAttributes(memberInfo, attributeType, true);
                attributes.Add(attributeType, result);
            }

            return result;
        }

        /// <summary>
        /// The first attribute of the given type (or derived from it), or null.
        /// </summary>
        public Attribute getCustomAttribute(Type attributeType)
        {
            Attribute[] result = getCustomAttributes(attributeType);
            return result.Length > 0 ? result[0] : null;
        }
    }

    public class MemberReflectionCache
    {
        public readonly MemberInfo memberInfo;
        public readonly AttributeReflectionCache attributeReflectionCache;

        public MemberReflectionCache(MemberInfo memberInfo)
        {
            this.memberInfo = memberInfo;
            attributeReflectionCache = new AttributeReflectionCache(memberInfo);
        }
    }

    public class TypeReflectionCache
    {
        public readonly AttributeReflectionCache attributeReflectionCache;

        private readonly Type type;
        private List<MemberReflectionCache> serializedMembers;

        public TypeReflectionCache(Type type)
        {
            this.type = type;
            attributeReflectionCache = new AttributeReflectionCache(type);
        }

        /// <summary>
        /// The instance fields and properties marked [Serialized], private ones of base classes included,
        /// base class members first. A member redeclared by a subclass is taken from the subclass.
        /// </summary>
        public IList<MemberReflectionCache> getSerializedMembers()
        {
            // Built once per type; every caller gets the same list instance, so callers must not
            // modify it.
            if (serializedMembers != null)
                return serializedMembers;

            List<Type> hierarchy = new List<Type>();
            // Stops before object and inserts at the front, so the list runs from the topmost base
            // down to the type itself: C : B : A gives [A, B, C].
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                hierarchy.Insert(0, t);

            List<MemberReflectionCache> members = new List<MemberReflectionCache>();
            Dictionary<string, int> memberIndexByName = new Dictionary<string, int>();
            // DeclaredOnly per level is what reaches private members of base classes; without it,
            // public inherited members would also be listed again at every level.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            foreach (Type t in hierarchy)
            {
                List<MemberInfo> declaredMembers = new List<MemberInfo>(t.GetFields(flags));
                declaredMembers.AddRange(t.GetProperties(flags));

                foreach (MemberInfo memberInfo in declaredMembers)
                {
                    PropertyInfo propertyInfo = memberInfo as PropertyInfo;
                    // Only non-indexed properties with both a getter and a setter qualify, since a
                    // value must be both read for saving and written for loading.
                    if (propertyInfo != null && (!propertyInfo.CanRead || !propertyInfo.CanWrite || propertyInfo.GetIndexParameters().Length > 0))
                        continue;

                    // With inherit true, [Serialized] on a base declaration of an overridden
                    // property still counts.
                    if (!Attribute.IsDefined(memberInfo, typeof(Serialized), true))
                        continue;

                    MemberReflectionCache member = new MemberReflectionCache(memberInfo);
                    int index;
                    // A redeclared name replaces the base entry at the base entry's position, so
                    // each name appears once and base order is kept. A field and a property with
                    // the same name also replace each other.
                    if (memberIndexByName.TryGetValue(memberInfo.Name, out index))
                    {
                        members[index] = member;
                    }
                    else
                    {
                        memberIndexByName.Add(memberInfo.Name, members.Count);
                        members.Add(member);
                    }
                }
            }

            serializedMembers = members;
            return serializedMembers;
        }
    }
}
