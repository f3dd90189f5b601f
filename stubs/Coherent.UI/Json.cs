// Stand-in for Coherent UI's binding layer (Coherent.UI.Binding): moves values between the game and the page as JSON,
// by public fields, through System.Text.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Coherent.UI.Binding
{
	public static class Json
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions
		{
			IncludeFields = true,
			Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
			TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
		};

		// the game's data types are read by their public fields; engine types' computed properties would never end
		static void FieldsOnly(JsonTypeInfo info)
		{
			if (info.Kind != JsonTypeInfoKind.Object) return;
			for (int i = info.Properties.Count - 1; i >= 0; i--)
				if (info.Properties[i].AttributeProvider is PropertyInfo) info.Properties.RemoveAt(i);
		}

		public static string Write(object value) => JsonSerializer.Serialize(value, value == null ? typeof(object) : value.GetType(), options);

		public static object[] ReadArgs(string json, ParameterInfo[] parameters)
		{
			object[] args = new object[parameters.Length];
			Utf8JsonReader reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(json ?? ""), new JsonReaderOptions { AllowMultipleValues = true });
			for (int i = 0; i < args.Length; i++)
			{
				Type t = parameters[i].ParameterType;
				args[i] = reader.Read() ? JsonSerializer.Deserialize(ref reader, t, options) : t.IsValueType ? Activator.CreateInstance(t) : null;
			}
			return args;
		}
	}
}
