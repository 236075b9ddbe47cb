// Stand-in for CodeStage Anti-Cheat Toolkit's obscured types (not the library): plain value holders,
// no key, no encoding; the JSON converter reads and writes them as their plain value.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// The library's ObscuredInt also keeps a decoy copy and reports a changed decoy while its
	/// ObscuredCheatingDetector runs; no type in this stub keeps a decoy or reports anything.
	/// </summary>
	[Serializable]
	public struct ObscuredInt
	{
		private readonly int value;

		private ObscuredInt(int value)
		{
			this.value = value;
		}

		public static implicit operator ObscuredInt(int value)
		{
			return new ObscuredInt(value);
		}

		public static implicit operator int(ObscuredInt value)
		{
			return value.value;
		}

		public override bool Equals(object obj)
		{
			return obj is ObscuredInt && ((ObscuredInt)obj).value == value;
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}

		public override string ToString()
		{
			return value.ToString();
		}

		public string ToString(string format)
		{
			return value.ToString(format);
		}
	}

	[Serializable]
	public struct ObscuredUInt
	{
		private readonly uint value;

		private ObscuredUInt(uint value)
		{
			this.value = value;
		}

		public static implicit operator ObscuredUInt(uint value)
		{
			return new ObscuredUInt(value);
		}

		public static implicit operator uint(ObscuredUInt value)
		{
			return value.value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}

	[Serializable]
	public struct ObscuredULong
	{
		private readonly ulong value;

		private ObscuredULong(ulong value)
		{
			this.value = value;
		}

		public static implicit operator ObscuredULong(ulong value)
		{
			return new ObscuredULong(value);
		}

		public static implicit operator ulong(ObscuredULong value)
		{
			return value.value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}

	[Serializable]
	public struct ObscuredShort
	{
		private readonly short value;

		private ObscuredShort(short value)
		{
			this.value = value;
		}

		public static implicit operator ObscuredShort(short value)
		{
			return new ObscuredShort(value);
		}

		public static implicit operator short(ObscuredShort value)
		{
			return value.value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}

	[Serializable]
	public struct ObscuredByte
	{
		private readonly byte value;

		private ObscuredByte(byte value)
		{
			this.value = value;
		}

		public static implicit operator ObscuredByte(byte value)
		{
			return new ObscuredByte(value);
		}

		public static implicit operator byte(ObscuredByte value)
		{
			return value.value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}

	[Serializable]
	public struct ObscuredFloat
	{
		private readonly float value;

		private ObscuredFloat(float value)
		{
			this.value = value;
		}

		public static implicit operator ObscuredFloat(float value)
		{
			return new ObscuredFloat(value);
		}

		public static implicit operator float(ObscuredFloat value)
		{
			return value.value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}

	[Serializable]
	public struct ObscuredBool
	{
		private readonly bool value;

		private ObscuredBool(bool value)
		{
			this.value = value;
		}

		public static implicit operator ObscuredBool(bool value)
		{
			return new ObscuredBool(value);
		}

		public static implicit operator bool(ObscuredBool value)
		{
			return value.value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}

	/// <summary>
	/// This stub makes it a struct, so converting a null string still gives a value, and its
	/// ToString returns null; the library's ObscuredString is a class, and null converts to null.
	/// </summary>
	[Serializable]
	public struct ObscuredString
	{
		private readonly string value;

		private ObscuredString(string value)
		{
			this.value = value;
		}

		public static implicit operator ObscuredString(string value)
		{
			return new ObscuredString(value);
		}

		public static implicit operator string(ObscuredString value)
		{
			return value.value;
		}

		public override string ToString()
		{
			return value;
		}
	}

	internal sealed class ObscuredJsonConverter : JsonConverter
	{
		private static readonly Dictionary<Type, Type> plainTypes = new Dictionary<Type, Type>
		{
			{ typeof(ObscuredInt), typeof(int) },
			{ typeof(ObscuredUInt), typeof(uint) },
			{ typeof(ObscuredULong), typeof(ulong) },
			{ typeof(ObscuredShort), typeof(short) },
			{ typeof(ObscuredByte), typeof(byte) },
			{ typeof(ObscuredFloat), typeof(float) },
			{ typeof(ObscuredBool), typeof(bool) },
			{ typeof(ObscuredString), typeof(string) }
		};

		public static bool IsObscured(Type type)
		{
			return plainTypes.ContainsKey(type);
		}

		public override bool CanConvert(Type objectType)
		{
			return IsObscured(objectType);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value is ObscuredInt) writer.WriteValue((int)(ObscuredInt)value);
			else if (value is ObscuredUInt) writer.WriteValue((uint)(ObscuredUInt)value);
			else if (value is ObscuredULong) writer.WriteValue((ulong)(ObscuredULong)value);
			else if (value is ObscuredShort) writer.WriteValue((short)(ObscuredShort)value);
			else if (value is ObscuredByte) writer.WriteValue((byte)(ObscuredByte)value);
			else if (value is ObscuredFloat) writer.WriteValue((float)(ObscuredFloat)value);
			else if (value is ObscuredBool) writer.WriteValue((bool)(ObscuredBool)value);
			else writer.WriteValue((string)(ObscuredString)value ?? "");
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return Activator.CreateInstance(objectType);

			object plain = serializer.Deserialize(reader, plainTypes[objectType]);
			if (objectType == typeof(ObscuredInt)) return (ObscuredInt)(int)plain;
			if (objectType == typeof(ObscuredUInt)) return (ObscuredUInt)(uint)plain;
			if (objectType == typeof(ObscuredULong)) return (ObscuredULong)(ulong)plain;
			if (objectType == typeof(ObscuredShort)) return (ObscuredShort)(short)plain;
			if (objectType == typeof(ObscuredByte)) return (ObscuredByte)(byte)plain;
			if (objectType == typeof(ObscuredFloat)) return (ObscuredFloat)(float)plain;
			if (objectType == typeof(ObscuredBool)) return (ObscuredBool)(bool)plain;
			return (ObscuredString)(string)plain;
		}
	}
}
