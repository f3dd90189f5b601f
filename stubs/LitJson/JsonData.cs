// Stand-in for LitJson's JsonData (a JSON value: object, array, string, number or boolean); small working replacement.
using System;
using System.Collections.Generic;

namespace LitJson
{
	public class JsonData
	{
		JsonType type;
		object value;
		List<JsonData> list;
		List<string> keys;
		Dictionary<string, JsonData> dict;

		public JsonData() { }
		public JsonData(string v) { Set(JsonType.String, v); }
		public JsonData(int v) { Set(JsonType.Int, v); }
		public JsonData(long v) { Set(JsonType.Long, v); }
		public JsonData(double v) { Set(JsonType.Double, v); }
		public JsonData(bool v) { Set(JsonType.Boolean, v); }

		void Set(JsonType t, object v) { type = t; value = v; list = null; keys = null; dict = null; }

		public bool IsObject => type == JsonType.Object;
		public bool IsArray => type == JsonType.Array;
		public bool IsString => type == JsonType.String;
		public bool IsInt => type == JsonType.Int;
		public bool IsLong => type == JsonType.Long;
		public bool IsDouble => type == JsonType.Double;
		public bool IsBoolean => type == JsonType.Boolean;

		public JsonType GetJsonType() => type;

		public void SetJsonType(JsonType t)
		{
			if (t == type) return;
			Set(t, null);
			if (t == JsonType.Array) list = new List<JsonData>();
			else if (t == JsonType.Object) { keys = new List<string>(); dict = new Dictionary<string, JsonData>(); }
			else if (t == JsonType.String) value = "";
			else if (t == JsonType.Int) value = 0;
			else if (t == JsonType.Long) value = 0L;
			else if (t == JsonType.Double) value = 0.0;
			else if (t == JsonType.Boolean) value = false;
		}

		List<JsonData> AsArray() { if (type == JsonType.None) SetJsonType(JsonType.Array); if (list == null) throw new InvalidOperationException("JsonData is not an array"); return list; }
		Dictionary<string, JsonData> AsObject() { if (type == JsonType.None) SetJsonType(JsonType.Object); if (dict == null) throw new InvalidOperationException("JsonData is not an object"); return dict; }

		/// <summary>
		/// Count is 0 here for a value that is neither an array nor an object, whereas LitJson
		/// throws InvalidOperationException.
		/// </summary>
		public int Count => list != null ? list.Count : dict != null ? dict.Count : 0;

		public JsonData this[string key]
		{
			get { return AsObject()[key]; }
			set { if (!AsObject().ContainsKey(key)) keys.Add(key); dict[key] = value; }
		}

		public JsonData this[int index]
		{
			get { return type == JsonType.Object ? dict[keys[index]] : AsArray()[index]; }
			set { if (type == JsonType.Object) dict[keys[index]] = value; else AsArray()[index] = value; }
		}

		public bool Contains(string key) => dict != null && dict.ContainsKey(key);

		public int Add(JsonData item) { AsArray().Add(item); return list.Count - 1; }

		// an object's entry as KeyValuePair<string, JsonData>, an array's element as JsonData
		public object GetIndex(int index) => type == JsonType.Object ? new KeyValuePair<string, JsonData>(keys[index], dict[keys[index]]) : (object)AsArray()[index];

		internal IEnumerable<KeyValuePair<string, JsonData>> Entries() { foreach (string k in keys) yield return new KeyValuePair<string, JsonData>(k, dict[k]); }
		internal IEnumerable<JsonData> Items() => list;
		internal object Value => value;

		public string ToJson() => JsonMapper.ToJson(this);

		/// <summary>
		/// For an object or array this gives JSON text, and for an unset value an empty string,
		/// whereas LitJson gives fixed placeholder text in these cases.
		/// </summary>
		public override string ToString() => type == JsonType.Object || type == JsonType.Array ? ToJson() : type == JsonType.None ? "" : type == JsonType.Double ? ((double)value).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);

		public static implicit operator JsonData(string v) => new JsonData(v);
		public static implicit operator JsonData(int v) => new JsonData(v);
		public static implicit operator JsonData(bool v) => new JsonData(v);

		public static explicit operator string(JsonData d) => d == null ? null : d.type == JsonType.String ? (string)d.value : throw new InvalidCastException("JsonData is " + d.type + ", not String");
		public static explicit operator bool(JsonData d) => d.type == JsonType.Boolean ? (bool)d.value : throw new InvalidCastException("JsonData is " + d.type + ", not Boolean");
		/// <summary>
		/// A double casts to int or long by truncating, so 2.9 gives 2, whereas LitJson throws
		/// unless the value holds that exact numeric type.
		/// </summary>
		public static explicit operator int(JsonData d) { object v = d.Number("Int"); return v is int i ? i : v is long l ? (int)l : (int)(double)v; }
		public static explicit operator long(JsonData d) { object v = d.Number("Long"); return v is int i ? i : v is long l ? l : (long)(double)v; }
		public static explicit operator double(JsonData d) { object v = d.Number("Double"); return v is int i ? i : v is long l ? l : (double)v; }

		// numbers convert between int, long and double as JSON does not tell them apart
		object Number(string wanted) => type == JsonType.Int || type == JsonType.Long || type == JsonType.Double ? value : throw new InvalidCastException("JsonData is " + type + ", not " + wanted);
	}
}
