// Stand-in for UnityEngine.JsonUtility (not Unity): Unity's field rules handed on to Newtonsoft.Json;
// the anti-cheat obscured types read and write as their plain value.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityContractResolver(),
			Converters = { new ObscuredJsonConverter() },
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			NullValueHandling = NullValueHandling.Ignore,
			DateParseHandling = DateParseHandling.None
		};

		public static string ToJson(object obj)
		{
			if (obj == null)
				return "";
			// Newtonsoft writes a top-level array or list here as a JSON array, whereas Unity's
			// JsonUtility writes {} for it and reads only an object at the top level.
			return JsonConvert.SerializeObject(obj, settings);
		}

		public static T FromJson<T>(string json)
		{
			if (string.IsNullOrEmpty(json))
				return default(T);
			return JsonConvert.DeserializeObject<T>(json, settings);
		}

		// Unity serializes the fields of an object that are public or [SerializeField], not static,
		// const, readonly or [NonSerialized], and whose type it can serialize; base class fields first.
		private static List<FieldInfo> SerializedFields(Type type)
		{
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				chain.Insert(0, t);

			List<FieldInfo> fields = new List<FieldInfo>();
			HashSet<string> names = new HashSet<string>();
			foreach (Type t in chain)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
						continue;
					if (!IsSerializableType(field.FieldType, false) || !names.Add(field.Name))
						continue;
					fields.Add(field);
				}
			}
			return fields;
		}

		private static bool IsSerializableType(Type type, bool element)
		{
			if (type.IsPrimitive || type == typeof(string) || type.IsEnum || ObscuredJsonConverter.IsObscured(type))
				return true;
			Type elementType = ListElementType(type);
			if (elementType != null)
				return !element && IsSerializableType(elementType, true);
			if (type.IsValueType && type.Namespace == "UnityEngine")
				return true;
			if (type.IsAbstract || type.IsInterface || type.Namespace == "System" || (type.Namespace != null && type.Namespace.StartsWith("System.")))
				return false;
			return type.IsDefined(typeof(SerializableAttribute), false);
		}

		// The element type of an array or a List<T>, else null.
		private static Type ListElementType(Type type)
		{
			if (type.IsArray)
				return type.GetArrayRank() == 1 ? type.GetElementType() : typeof(void);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return type.GetGenericArguments()[0];
			return null;
		}

		// Unity keeps no nulls in serialized data: a string reads and writes as "", an array or list
		// as empty, a nested object as a new one (unless its type contains itself).
		private static object NonNull(Type type)
		{
			if (type == typeof(string))
				return "";
			if (type.IsArray)
				return Array.CreateInstance(type.GetElementType(), 0);
			if (ListElementType(type) != null)
				return Activator.CreateInstance(type);
			if (type.IsValueType || ContainsItself(type, type, new HashSet<Type>()))
				return null;
			object obj = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: RuntimeHelpers.GetUninitializedObject(type);
			FillNulls(obj);
			return obj;
		}

		private static void FillNulls(object obj)
		{
			foreach (FieldInfo field in SerializedFields(obj.GetType()))
			{
				if (!field.FieldType.IsValueType && field.GetValue(obj) == null)
					field.SetValue(obj, NonNull(field.FieldType));
			}
		}

		private static bool ContainsItself(Type type, Type target, HashSet<Type> seen)
		{
			foreach (FieldInfo field in SerializedFields(type))
			{
				Type t = field.FieldType;
				if (t.IsValueType || t == typeof(string) || ListElementType(t) != null || ObscuredJsonConverter.IsObscured(t))
					continue;
				if (t == target || (seen.Add(t) && ContainsItself(t, target, seen)))
					return true;
			}
			return false;
		}

		private sealed class UnityContractResolver : DefaultContractResolver
		{
			public UnityContractResolver()
			{
				IgnoreSerializableInterface = true;
			}

			protected override JsonContract CreateContract(Type objectType)
			{
				if (objectType.IsPrimitive || objectType == typeof(string) || objectType.IsEnum
					|| ListElementType(objectType) != null || ObscuredJsonConverter.IsObscured(objectType)
					|| Nullable.GetUnderlyingType(objectType) != null)
					return base.CreateContract(objectType);

				JsonObjectContract contract = CreateObjectContract(objectType);
				// Unity runs no constructor with parameters: without a default one, the object starts blank.
				if (contract.DefaultCreator == null && !objectType.IsValueType)
				{
					contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
					contract.DefaultCreatorNonPublic = false;
				}
				contract.OnDeserializedCallbacks.Add((obj, context) => FillNulls(obj));
				return contract;
			}

			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
			{
				List<JsonProperty> properties = new List<JsonProperty>();
				foreach (FieldInfo field in SerializedFields(type))
				{
					JsonProperty property = CreateProperty(field, memberSerialization);
					property.PropertyName = field.Name;
					property.Readable = true;
					property.Writable = true;
					property.Ignored = false;
					property.ValueProvider = new FieldValueProvider(field);
					properties.Add(property);
				}
				return properties;
			}
		}

		private sealed class FieldValueProvider : IValueProvider
		{
			private readonly FieldInfo field;

			public FieldValueProvider(FieldInfo field)
			{
				this.field = field;
			}

			public object GetValue(object target)
			{
				return field.GetValue(target) ?? NonNull(field.FieldType);
			}

			public void SetValue(object target, object value)
			{
				field.SetValue(target, value);
			}
		}
	}
}
