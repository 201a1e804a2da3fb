/*
 * Turns ISerialized objects into nested string-keyed dictionaries and back again, using reflection
 * over the members marked Serialized. Vectors, quaternions and colors become float arrays, and a
 * type name is stored under "@type". MonoBehaviours also get an "@id", their position and rotation
 * and their customization entries. On the way back, plain values are set at once, while members
 * that point at other objects are handed to Deserializer handlers that look up saved ids. After
 * loading, each object is registered for lookup by id and, if it is a MonoBehaviour, with the game
 * controller. A static counter hands out new ids.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;

public abstract class Serializer
{

	/// <summary>
	/// Shared counter behind nextId; it starts at 0, so the first id handed out is "1", and only
	/// nextId changes it here.
	/// </summary>
	private static int id;
	/// <summary>
	/// Cached so the tag search runs once rather than on every call.
	/// </summary>
	private static GameController gameController;	

	protected Serializer ()
	{
	}

	private static GameController getGameController() {
		// Unity's overloaded == makes a destroyed GameController compare equal to null, so a stale
		// cache triggers a fresh tag lookup.
		if (gameController == null) gameController = GameObject.FindWithTag("GameController").GetComponent<GameController>();
		return gameController;
	}	

	/// <summary>
	/// Stored as [x, y, z]; deserializeVector3 reads the same order back.
	/// </summary>
	public static object makeSerializable(Vector3 vector3) {
		return new float[]{vector3.x, vector3.y, vector3.z};
	}

	public static object makeSerializable(Vector2 vector2) {
		return new float[]{vector2.x, vector2.y};
	}

	/// <summary>
	/// Stored as [x, y, z, w], the argument order of the Quaternion constructor used in
	/// deserializeQuaternion.
	/// </summary>
	public static object makeSerializable(Quaternion quaternion) {
		return new float[]{quaternion.x, quaternion.y, quaternion.z, quaternion.w};
	}

	/// <summary>
	/// Alpha is not stored; deserializeColor uses the three-argument Color constructor, whose alpha
	/// is 1, so a color with a = 0.5 loads with a = 1.
	/// </summary>
	public static object makeSerializable(Color color) {
		return new float[]{color.r, color.g, color.b};
	}

	/// <summary>
	/// Expects a List&lt;object&gt; of boxed doubles, as the decoded data supplies; each element is
	/// unboxed to double and then narrowed to float, so [1.0, 2.0, 3.0] gives Vector3(1, 2, 3), and
	/// a boxed int or float here would throw InvalidCastException.
	/// </summary>
	public static Vector3 deserializeVector3(object obj) {
		var arr = (List<object>)obj;
		return new Vector3((float)(double)arr[0], (float)(double)arr[1], (float)(double)arr[2]);
	}

	public static Vector2 deserializeVector2(object obj) {
		var arr = (List<object>)obj;
		return new Vector2((float)(double)arr[0], (float)(double)arr[1]);
	}

	public static Quaternion deserializeQuaternion(object obj) {
		var arr = (List<object>)obj;
		return new Quaternion((float)(double)arr[0], (float)(double)arr[1], (float)(double)arr[2], (float)(double)arr[3]);
	}

	public static Color deserializeColor(object obj) {
		var arr = (List<object>)obj;
		return new Color((float)(double)arr[0], (float)(double)arr[1], (float)(double)arr[2]);
	}

	public static ISerialized deserializeObject(SerializationContext context, Dictionary<string, object> values) {
		string typeName = (string)values["@type"];

		var type = Type.GetType(typeName);
		if (type == null) {
			Debug.LogWarning("Couldn't deserialize type (doesn't exist): " + typeName);
			return null;
		}
		var item = System.Activator.CreateInstance(type) as ISerialized;
		deserialize(context, item, values);
		return item;
	}

	public static SerializedMonoBehaviour instantiateMonoBehaviour(SerializationContext context, Dictionary<string, object> values) {
		string typeName = (string)values["@type"];

		try {
			return ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<SerializedMonoBehaviour>(typeName);
		} catch(Exception) {
			Debug.LogWarning("Couldn't load object: " + typeName);
			return null;
		}
	}

	/// <summary>
	/// A null from instantiation is passed straight on, so callers must expect null for objects
	/// whose prefab could not be loaded.
	/// </summary>
	public static SerializedMonoBehaviour instantiateAndDeserializeMonoBehaviour(SerializationContext context, Dictionary<string, object> values) {
		SerializedMonoBehaviour item = instantiateMonoBehaviour(context, values);
		if (item == null) return null;
		deserialize(context, item, values);
		return item;
	}

	public static Dictionary<string, object> serialize<T>(SerializationContext context, T serializedObject) where T : ISerialized {
		return serialize(context, (ISerialized)serializedObject);
	}

	public static Dictionary<string, object> serialize(SerializationContext context, ISerialized serializedObject) {
		var values = new Dictionary<string, object>();

		values.Add("@type", serializedObject.getReferenceName());

		// Only referenceable objects get an "@id"; deserialize later registers the object under
		// this same string, which is how reference members find it again.
		if (serializedObject.canBeReferenced()) {
			values.Add("@id", serializedObject.getId());
		}

		Type objectType = serializedObject.GetType();
		// The cached type data supplies both class-level attributes, such as position and
		// rotation, and the list of serialized members.
		var typeInfo = ReflectionCache.getTypeCache(objectType);

		if (serializedObject is SerializedMonoBehaviour) {
			SerializedMonoBehaviour smb = (SerializedMonoBehaviour)serializedObject;
			
			// Serialize (optional) position
			SerializedPosition positionAttribute = (SerializedPosition)typeInfo.attributeReflectionCache.getCustomAttribute(typeof(SerializedPosition));
			// The attribute chooses the key; the value comes from getPositionForSerialization, not
			// straight from the transform.
			if (positionAttribute != null) {
				string name = positionAttribute.name;
				values.Add(name, Serializer.makeSerializable(smb.getPositionForSerialization()));
			}
			
			// Serialize (optional) rotation
			SerializedRotation rotationAttribute = (SerializedRotation)typeInfo.attributeReflectionCache.getCustomAttribute(typeof(SerializedRotation));
			if (rotationAttribute != null) {
				string name = rotationAttribute.name;
				values.Add(name, Serializer.makeSerializable(smb.getRotationForSerialization()));
			}

			// get customizations
			var customizations = smb.GetComponents<IObjectCustomization>();
			// Each kind of customization is written under a fixed key ("@c", "@s", "@pss"), which
			// deserialize reads back. Two components of the same kind would make Add throw on the
			// repeated key.
			foreach(var customization in customizations)
			{
				if (customization is CustomColorsAbstract)
				{
					values.Add("@c", (customization as CustomColorsAbstract).serialize());
				}
				if (customization is CustomSize)
				{
					values.Add("@s", (customization as CustomSize).serialize());
				}
				if (customization is CustomParticleSystemSettings)
				{
					values.Add("@pss", (customization as CustomParticleSystemSettings).serialize());
				}
			}

		}

		IList<ReflectionCache.MemberReflectionCache> memberInfoCache = typeInfo.getSerializedMembers();

		for (var i = 0; i < memberInfoCache.Count; i++)
		{
			serializeFieldOrProperty(context, serializedObject, values, memberInfoCache[i]);
		}

		// The hook runs after all automatic entries exist, so it can read them or add its own
		// extra keys.
		serializedObject.serialize(context, values);

		return values;
	}

	/// <summary>
	/// Reads one member by reflection, lets constraint attributes veto it, and writes it in one of
	/// three forms: an id or a nested dictionary for ISerialized values, an array for lists, or a
	/// simple value.
	/// </summary>
	private static void serializeFieldOrProperty(SerializationContext context, ISerialized serializedObject, Dictionary<string, object> values, ReflectionCache.MemberReflectionCache memberInfoCache) 
	{
		var memberInfo = memberInfoCache.memberInfo;

		Serialized serializedAttribute = (Serialized)memberInfoCache.attributeReflectionCache.getCustomAttribute(typeof(Serialized));
		// A member in the cached list but without a Serialized attribute is skipped.
		if (serializedAttribute == null) return;

		object value = null;

		if (memberInfo is PropertyInfo) {
			value = (memberInfo as PropertyInfo).GetValue(serializedObject, null);
		} else if (memberInfo is FieldInfo) {
			value = (memberInfo as FieldInfo).GetValue(serializedObject);
		}

		var serializationConstraints = memberInfoCache.attributeReflectionCache.getCustomAttributes(typeof(SerializationConstraintAttribute));
		// Every constraint must agree; the first one whose shouldSerialize returns false ends the
		// method, and no key is written.
		foreach(var serializationConstraint in serializationConstraints)
		{
			if (!(serializationConstraint as SerializationConstraintAttribute).shouldSerialize(context, value))
			{
				return;
			}
		}

		// value.Equals(null) also catches destroyed Unity objects, which override Equals to report
		// equality with null; such members get no key at all.
		if (value == null || value.Equals(null)) return;

		string key = memberInfo.Name;

		// A non-empty attribute name replaces the member name as key, so a member "colors"
		// declared with the name "c" is stored under "c"; deserializeFieldOrProperty uses the same
		// rule.
		if (serializedAttribute.name != string.Empty)
			key = serializedAttribute.name;

		if (value is ISerialized) {
			// MonoBehaviours and SerializedReference members are saved as their id string only,
			// while other ISerialized values are nested inline as full dictionaries.
			if (value is SerializedMonoBehaviour || serializedAttribute is SerializedReference) {
				if ((value as ISerialized).canBeReferenced())
				{
					values.Add(key, (value as ISerialized).getId());
				} else {
					// A non-referenceable value is logged and left out, so loading leaves that
					// member as it was.
					Debug.LogError("Can't serialize reference to type: " + (value as ISerialized).getReferenceName() + " - canBeReferenced() is false");
				}
			} else {
				values.Add(key, serialize(context, value as ISerialized));
			}
		} else if (value is IList) {
			// list of something
			Type[] listElementTypes = value.GetType().GetGenericArguments();

			if (serializedAttribute is SerializedReference) {
				if (listElementTypes.Length > 0 && typeof(ISerialized).IsAssignableFrom(listElementTypes[0])) {
					// A list of references becomes an array of id strings in list order, such as
					// ["4", "9"].
					values.Add(key, (value as IList).Cast<ISerialized>().Select(serializedRef =>serializedRef.getId()).ToArray());
				} else {
					Debug.LogError("List content has to be of type ISerialized!");
					return;
				}
			} else {
				// We have a list with some serialized data, so just serialize that
				values.Add(key, (value as IList).Cast<object>().Select(serializedRef => serializeSimpleType(context, serializedRef)).ToArray());
			}
		} else {
			// Something simple, so we just add it
			values.Add(key, serializeSimpleType(context, value));
		}
	}

	/**
	 * This method will serialize a simple value.
	 */ 
	private static object serializeSimpleType(SerializationContext context, object value) {
		// Serializing some types
		if (value is Vector3) {
			return Serializer.makeSerializable((Vector3)value);
		} else if (value is Vector2) {
			return Serializer.makeSerializable((Vector2)value);
		} else if (value is Quaternion) {
			return Serializer.makeSerializable((Quaternion)value);
		} else if (value is Color) {
			return Serializer.makeSerializable((Color)value);
		} else if (value is SerializedRawObject) {
			// Raw objects are nested as full dictionaries with their own "@type", which
			// deserializeSimpleType turns back into objects through deserializeObject.
			return Serializer.serialize(context, (SerializedRawObject)value);
		}

		// Enums and anything that is not specifically serialized, will be serialized by the later call to JSON.Encode!
		return value;
	}

	/// <summary>
	/// Generic overload; it only casts and forwards to the ISerialized version.
	/// </summary>
	public static void deserialize<T>(SerializationContext context, T serializedObject, Dictionary<string, object> values) where T : ISerialized {
		deserialize(context, (ISerialized)serializedObject, values);
	}

	/// <summary>
	/// Applies transform data first, then members, then the object's deserialize hook, then marks
	/// it deserialized and registers its id. Reference members are queued through
	/// addResolveReferenceHandler rather than set here.
	/// </summary>
	public static void deserialize(SerializationContext context, ISerialized serializedObject, Dictionary<string, object> values) {

		Type objectType = serializedObject.GetType();

		// We need to handle special serializer attributes like position and rotation
		ReflectionCache.TypeReflectionCache typeInfo = ReflectionCache.getTypeCache(objectType);
		if (serializedObject is SerializedMonoBehaviour) {
			SerializedMonoBehaviour smb = (SerializedMonoBehaviour)serializedObject;
			
			// Deserialize (optional) position
			SerializedPosition positionAttribute = (SerializedPosition)typeInfo.attributeReflectionCache.getCustomAttribute(typeof(SerializedPosition));
			if (positionAttribute != null) {
				string name = positionAttribute.name;
				// A missing key leaves the transform where it is instead of failing.
				if (values.ContainsKey(name))
				{
					smb.gameObject.transform.position = Serializer.deserializeVector3(values[name]);
				}
			}
			
			// Deserialize (optional) rotation
			SerializedRotation rotationAttribute = (SerializedRotation)typeInfo.attributeReflectionCache.getCustomAttribute(typeof(SerializedRotation));
			if (rotationAttribute != null) {
				string name = rotationAttribute.name;
				if (values.ContainsKey(name))
				{
				// Written to transform.rotation, which is world-space, just as position above is
				// set through transform.position.
				smb.gameObject.transform.rotation = Serializer.deserializeQuaternion(values[name]);
				}					
			}

		}

		IList<ReflectionCache.MemberReflectionCache> memberInfoCache = typeInfo.getSerializedMembers();

		for (var i = 0; i < memberInfoCache.Count; i++) {
			deserializeFieldOrProperty(context, serializedObject, values, memberInfoCache[i]);
		}

		// The hook runs after every plain member is set, so it can build on them.
		serializedObject.deserialize(context, values);
		serializedObject.setIsDeserialized(true);

		// Registering under the saved "@id" lets the queued reference handlers of other objects
		// find this one; an object without "@id" in the data is not registered.
		if (serializedObject.canBeReferenced() && values.ContainsKey("@id")) {
			Deserializer.Instance.addReferenceableObject(serializedObject, (string)values["@id"]);
		}

		// Special MonoBehaviour stuff
		if (serializedObject is SerializedMonoBehaviour) {
			SerializedMonoBehaviour item = (SerializedMonoBehaviour)serializedObject;
			
			// Every deserialized MonoBehaviour is added to the game controller, the same registry
			// nextId checks while saving.
			getGameController().addSerializedObject(item);

			// Customization data is applied only if the object has the matching component;
			// otherwise the entry is ignored.
			if (values.ContainsKey("@c"))
			{
				CustomColorsAbstract customColors = item.GetComponent<CustomColorsAbstract>();
				if (customColors != null)
				{
					customColors.deserialize(values["@c"]);
				}
			}

			if (values.ContainsKey("@s"))
			{
				CustomSize customSize = item.GetComponent<CustomSize>();
				if (customSize != null)
				{
					customSize.deserialize(values["@s"]);
				}
			}
			
			if (values.ContainsKey("@pss"))
			{
				CustomParticleSystemSettings customPs = item.GetComponent<CustomParticleSystemSettings>();
				if (customPs != null)
				{
					customPs.deserialize(values["@pss"]);
				}
			}
		}

	}

	/// <summary>
	/// Mirrors serializeFieldOrProperty: it finds the key, converts the stored value to the
	/// member's declared type and assigns it. References are resolved later through the
	/// Deserializer.
	/// </summary>
	private static void deserializeFieldOrProperty(SerializationContext context, ISerialized serializedObject, Dictionary<string, object> values, ReflectionCache.MemberReflectionCache memberInfoCache)
	{
		var memberInfo = memberInfoCache.memberInfo;

		// Don't serialize this thing?
		Serialized serializedAttribute = (Serialized)memberInfoCache.attributeReflectionCache.getCustomAttribute(typeof(Serialized));
		if (serializedAttribute == null) return;

		// should we skip this property/field already?
		DontSerializeIn dontSerializeInAttribute = (DontSerializeIn)memberInfoCache.attributeReflectionCache.getCustomAttribute(typeof(DontSerializeIn));
		// The member is skipped when the context flag and the mask share any bit: flag 2 with mask
		// 3 gives 2 & 3 = 2 > 0, so it is skipped, while flag 4 with mask 3 gives 0, so it is
		// read.
		if (dontSerializeInAttribute != null && (((int)context.contextFlag & (int)dontSerializeInAttribute.serializationContextMask)) > 0)
			return;

		var key = memberInfo.Name;

		if (serializedAttribute.name != string.Empty)
			key = serializedAttribute.name;

		object value = null;
		// Only overwrite this field/property if it was contained!
		if (!values.TryGetValue(key, out value)) return;

		Type fieldOrPropertyType = null;
		if (memberInfo is PropertyInfo) {
			fieldOrPropertyType = (memberInfo as PropertyInfo).PropertyType;
		} else if (memberInfo is FieldInfo) {
			fieldOrPropertyType = (memberInfo as FieldInfo).FieldType;
		}
		
		// Members that are neither fields nor properties are ignored.
		if (fieldOrPropertyType == null) return;
		
		if (typeof(ISerialized).IsAssignableFrom(fieldOrPropertyType)) {
			// Reference or an object of unkown type
			if (typeof(SerializedMonoBehaviour).IsAssignableFrom(fieldOrPropertyType) || serializedAttribute is SerializedReference) {
				Deserializer.Instance.addResolveReferenceHandler(() => {
					value = Deserializer.Instance.resolveReference<ISerialized>((string)value);
					if (memberInfo is PropertyInfo) {
						(memberInfo as PropertyInfo).SetValue(serializedObject, value, null);
					} else if (memberInfo is FieldInfo) {
						(memberInfo as FieldInfo).SetValue(serializedObject, value);
					}
				});
			} else {

				// See if we have to pull out the reference and then just deserialize the object's value into it!
				if (Attribute.IsDefined(memberInfo, typeof(DontInstantiateNewWhenDeserializing)))
				{
					if (memberInfo is PropertyInfo) {
						var propertyInfo = memberInfo as PropertyInfo;
						var referenceObject = (SerializedRawObject)propertyInfo.GetValue(serializedObject, null);
						deserialize(context, referenceObject, (Dictionary<string, object>)value);
					} else if (memberInfo is FieldInfo) {
						var fieldInfo = memberInfo as FieldInfo;
						var referenceObject = (SerializedRawObject)fieldInfo.GetValue(serializedObject);
						deserialize(context, referenceObject, (Dictionary<string, object>)value);
					}
				}
				else
				{
					// A new object is built from the nested "@type", which may name a subclass of
					// the declared member type; an unknown type yields null, and null is then
					// assigned.
					var item = deserializeObject(context, (Dictionary<string, object>)value);
					
					if (memberInfo is PropertyInfo)
					{
						(memberInfo as PropertyInfo).SetValue(serializedObject, item, null);
					}
					else if (memberInfo is FieldInfo)
					{
						(memberInfo as FieldInfo).SetValue(serializedObject, item);
					}
				}
			}
			// Returning here keeps ISerialized members out of the generic assignment at the end.
			return;
		}

		if (typeof(IList).IsAssignableFrom(fieldOrPropertyType))
		{
			if (serializedAttribute is SerializedReference)
			{
				// list of references
				IList valueObject = null;
				if (memberInfo is PropertyInfo) {
					valueObject = (IList)(memberInfo as PropertyInfo).GetValue(serializedObject, null);
				}
				else if (memberInfo is FieldInfo) {
					valueObject = (IList)(memberInfo as FieldInfo).GetValue(serializedObject);
				}
				
				// The handler appends to the existing list without clearing it. Ids that do not
				// resolve are skipped with a warning, so ["3", "7"] with no object "7" adds one
				// item.
				if (valueObject != null) {
					Deserializer.Instance.addResolveReferenceHandler(() =>{
						var valuesList = (List<object>)value;
						foreach(var item in valuesList)
						{
							var refObj = Deserializer.Instance.resolveReference<ISerialized>((string)item);
							if (refObj == null)
							{
								Debug.LogWarning("The object with id " + item + " referenced by list \"" + key + "\" doesn't exist. Skipping.");
								continue;
							}
							valueObject.Add(refObj);
						}
					});
				}
				
				// Got nothing more to do as we already pull the stuff from the deserializer via "resolveReference"!
				return;
			}
			
			// Check if we want to put simple values into a list now
			
			if (fieldOrPropertyType.IsArray)
			{
				// A fresh array sized to the saved data is built, so three saved entries give a
				// three-element array whatever the field held before.
				var serializedList = (List<object>)value;
				
				var elementType = fieldOrPropertyType.GetElementType();
				var deserializedArray = Array.CreateInstance(elementType, serializedList.Count);
				for (int i = 0; i < deserializedArray.Length; i++)
				{
					deserializedArray.SetValue(deserializeSimpleType(context, serializedList[i], elementType), i);
				}
				
				value = deserializedArray;
			} else {
				// Non-array lists take their element type from the first generic argument.
				Type listElementType = fieldOrPropertyType.GetGenericArguments()[0];
				IList deserializedList = null;

				// Reuse the existing list instead of creating a new one
				if (Attribute.IsDefined(memberInfo, typeof(DontInstantiateNewWhenDeserializing)))
				{
					if (memberInfo is PropertyInfo) {
						deserializedList = (IList)(memberInfo as PropertyInfo).GetValue(serializedObject, null);
					} else if (memberInfo is FieldInfo) {
						deserializedList = (IList)(memberInfo as FieldInfo).GetValue(serializedObject);
					}
				}
				else
				{
					deserializedList = createGenericList(listElementType);
				}
				
				foreach(var v in (List<object>)value)
				{
					deserializedList.Add(deserializeSimpleType(context, v, listElementType));
				}
				
				value = deserializedList;
			}

		} else if (typeof(IDictionary).IsAssignableFrom(fieldOrPropertyType)) 
		{
			// Saved keys are strings and are converted through deserializeSimpleType, so "5"
			// becomes 5 for a Dictionary<int, T> and an enum key is parsed by name.
			Type keyElementType = fieldOrPropertyType.GetGenericArguments()[0];
			Type valueElementType = fieldOrPropertyType.GetGenericArguments()[1];
			
			// A new dictionary always replaces the member's current one.
			var dict = createGenericDictionary(keyElementType, valueElementType);
			var dictData = (Dictionary<string, object>)value;
			foreach(var dictKeyValue in dictData)
			{
				dict.Add(deserializeSimpleType(context, dictKeyValue.Key, keyElementType), 
				         deserializeSimpleType(context, dictKeyValue.Value, valueElementType));
			}
			
			value = dict;

		} else {

			// Anything else, including enums and nested raw objects, is converted by
			// deserializeSimpleType.
			value = deserializeSimpleType(context, value, fieldOrPropertyType);

		}

		// Last step: Set the variable in the object that we are deserializing right now
		if (memberInfo is PropertyInfo) 
		{
			(memberInfo as PropertyInfo).SetValue(serializedObject, value, null);
		}
		else if (memberInfo is FieldInfo) 
		{
			(memberInfo as FieldInfo).SetValue(serializedObject, value);
		}

	}

	/// <summary>
	/// Checks run in a fixed order: vector, quaternion and color shapes, then enums, then
	/// non-MonoBehaviour ISerialized types, and finally general IConvertible conversion.
	/// </summary>
	private static object deserializeSimpleType(SerializationContext context, object value, Type type) {

		if (typeof(Vector3).IsAssignableFrom(type)) {
			return deserializeVector3(value);
		} else if (typeof(Vector2).IsAssignableFrom(type)) {
			return deserializeVector2(value);
		} else if (typeof(Quaternion).IsAssignableFrom(type)) {
			return deserializeQuaternion(value);
		} else if (typeof(Color).IsAssignableFrom(type)) {
			return deserializeColor(value);
		} else if (type.IsEnum) {
			// Enums are stored by name; Enum.IsDefined on a string checks names case-sensitively,
			// and an unknown name yields the enum's zero value from Activator.CreateInstance, with
			// a warning.
			if (!Enum.IsDefined(type, (string)value))
			{
				var defaultValue = Activator.CreateInstance(type);
				Debug.LogWarning("Enum value " + value + " doesn't exist for type " + type +  " - returning default value of " + defaultValue + " instead");
				return defaultValue;
			}

			return Enum.Parse(type, (string)value);
		} else if (typeof(ISerialized).IsAssignableFrom(type) && !typeof(SerializedMonoBehaviour).IsAssignableFrom(type)) {
			// deserialize object
			return deserializeObject(context, (Dictionary<string, object>)value);
		}
		
		// Convert.ChangeType bridges the decoder's number types, so a decoded double 2 for an int
		// member becomes 2. Non-convertible values pass through unchanged, and null stays null.
		if (value != null && value is IConvertible) {
			return Convert.ChangeType(value, type);
		} else if (value != null) {
			return value;
		}
		
		return null;
	}
	
	/// <summary>
	/// Builds List&lt;T&gt; at runtime from a Type, such as List&lt;Color&gt; for Color, so the
	/// converted elements can be added without knowing T at compile time.
	/// </summary>
	private static IList createGenericList(Type typeInList) {
		Type listType = typeof(List<>).MakeGenericType(new Type[]{ typeInList });
		return (IList)Activator.CreateInstance(listType);
	}	

	/// <summary>
	/// Same approach for Dictionary&lt;K, V&gt;, built from the member's two generic arguments.
	/// </summary>
	private static IDictionary createGenericDictionary(Type dictionaryKeyType, Type dictionaryValueType) {
		var dictionaryType = typeof(Dictionary<,>).MakeGenericType(new Type[]{dictionaryKeyType, dictionaryValueType});
		return (IDictionary)Activator.CreateInstance(dictionaryType);
	}

	public static string nextId(ISerialized forItem)
	{
		var gc = Serializer.getGameController();
		// An object can be asked for its id while being referenced before it has been saved
		// itself; registering it with the game controller during a save makes sure it gets written
		// too.
		if (gc.isSavingGame && forItem is SerializedMonoBehaviour && gc.hasSerializedObject((SerializedMonoBehaviour)forItem) == false)
		{
			// Sometimes, we have references set that are only serialized later. We have to make sure that the object that is currently being serialized
			// is known to the game controller - otherwise it will never be saved!
			gc.addSerializedObject((SerializedMonoBehaviour)forItem);
		}

		// Ids are the counter's running value as decimal strings ("1", "2", ...), distinct for as
		// long as the static counter keeps counting.
		id++;		
		return id.ToString();
	}

}
