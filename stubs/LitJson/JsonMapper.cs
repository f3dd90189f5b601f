// Stand-in for LitJson's JsonMapper (JSON text to a JsonData tree and objects to JSON text); small working replacement
// that reads through System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace LitJson
{
	public static class JsonMapper
	{
		static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		public static JsonData ToObject(string json)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json, options))
					return Read(doc.RootElement);
			}
			catch (System.Text.Json.JsonException e) { throw new JsonException("Invalid JSON: " + e.Message, e); }
			catch (ArgumentException e) { throw new JsonException("Invalid JSON: " + e.Message, e); }
		}

		static JsonData Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					JsonData o = new JsonData();
					o.SetJsonType(JsonType.Object);
					foreach (JsonProperty p in e.EnumerateObject()) o[p.Name] = Read(p.Value);
					return o;
				case JsonValueKind.Array:
					JsonData a = new JsonData();
					a.SetJsonType(JsonType.Array);
					foreach (JsonElement i in e.EnumerateArray()) a.Add(Read(i));
					return a;
				case JsonValueKind.String: return new JsonData(e.GetString());
				case JsonValueKind.Number:
					if (e.TryGetInt32(out int n)) return new JsonData(n);
					if (e.TryGetInt64(out long l)) return new JsonData(l);
					return new JsonData(e.GetDouble());
				case JsonValueKind.True: return new JsonData(true);
				case JsonValueKind.False: return new JsonData(false);
				default: return null;
			}
		}

		// JsonData as it is; other objects by their public fields and properties, lists as arrays, dictionaries as objects
		public static string ToJson(object obj)
		{
			StringBuilder sb = new StringBuilder();
			Write(sb, obj);
			return sb.ToString();
		}

		static void Write(StringBuilder sb, object obj)
		{
			switch (obj)
			{
				case null: sb.Append("null"); return;
				case JsonData d: WriteData(sb, d); return;
				case string s: WriteString(sb, s); return;
				case bool b: sb.Append(b ? "true" : "false"); return;
				case char c: WriteString(sb, c.ToString()); return;
				case Enum en: sb.Append(Convert.ToInt64(en).ToString(CultureInfo.InvariantCulture)); return;
				case double v: WriteDouble(sb, v.ToString("R", CultureInfo.InvariantCulture)); return;
				case float v: WriteDouble(sb, v.ToString("R", CultureInfo.InvariantCulture)); return;
				case IFormattable f when obj.GetType().IsPrimitive || obj is decimal: sb.Append(f.ToString(null, CultureInfo.InvariantCulture)); return;
				case IDictionary dict:
					sb.Append('{');
					bool first = true;
					foreach (DictionaryEntry en in dict) { if (!first) sb.Append(','); first = false; WriteString(sb, Convert.ToString(en.Key, CultureInfo.InvariantCulture)); sb.Append(':'); Write(sb, en.Value); }
					sb.Append('}');
					return;
				case IEnumerable list:
					sb.Append('[');
					bool firstItem = true;
					foreach (object i in list) { if (!firstItem) sb.Append(','); firstItem = false; Write(sb, i); }
					sb.Append(']');
					return;
			}
			sb.Append('{');
			bool firstMember = true;
			foreach (MemberInfo m in obj.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
			{
				object v;
				if (m is FieldInfo fi) v = fi.GetValue(obj);
				else if (m is PropertyInfo pi && pi.CanRead && pi.GetIndexParameters().Length == 0) v = pi.GetValue(obj);
				else continue;
				if (!firstMember) sb.Append(',');
				firstMember = false;
				WriteString(sb, m.Name);
				sb.Append(':');
				Write(sb, v);
			}
			sb.Append('}');
		}

		static void WriteData(StringBuilder sb, JsonData d)
		{
			switch (d.GetJsonType())
			{
				case JsonType.Object:
					sb.Append('{');
					bool first = true;
					foreach (var kv in d.Entries()) { if (!first) sb.Append(','); first = false; WriteString(sb, kv.Key); sb.Append(':'); Write(sb, kv.Value); }
					sb.Append('}');
					return;
				case JsonType.Array:
					sb.Append('[');
					bool firstItem = true;
					foreach (JsonData i in d.Items()) { if (!firstItem) sb.Append(','); firstItem = false; Write(sb, i); }
					sb.Append(']');
					return;
				case JsonType.None: sb.Append("null"); return;
				default: Write(sb, d.Value); return;
			}
		}

		// keeps a decimal point so the number reads back as a double
		static void WriteDouble(StringBuilder sb, string s)
		{
			sb.Append(s);
			if (s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0) sb.Append(".0");
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}
	}
}
