// Stand-in for MiniJson, the plain JSON reader and writer the project calls (a third-party class in
// the global namespace): parsing and writing hand on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

/// <summary>
/// JSON text to plain data and back: objects are Dictionary&lt;string, object&gt;, arrays
/// List&lt;object&gt;, integers long, other numbers double, then string, bool and null.
/// </summary>
public static class MiniJson
{
	/// <summary>
	/// Null when the text is not JSON.
	/// </summary>
	public static object Deserialize(string json)
	{
		if (json == null)
			return null;

		try
		{
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				return _ToObject(document.RootElement);
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	internal static object _ToObject(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				var dict = new Dictionary<string, object>();
				foreach (var property in element.EnumerateObject())
					dict[property.Name] = _ToObject(property.Value);
				return dict;
			case JsonValueKind.Array:
				var list = new List<object>();
				foreach (var item in element.EnumerateArray())
					list.Add(_ToObject(item));
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long longValue;
				if (element.TryGetInt64(out longValue))
					return longValue;
				return element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	/// <summary>
	/// Writes dictionaries (keys as their text), lists, numbers, strings, bools and null; an enum
	/// or any other value is written as its text.
	/// </summary>
	public static string Serialize(object obj)
	{
		using (var stream = new MemoryStream())
		{
			using (var writer = new Utf8JsonWriter(stream))
			{
				_Write(writer, obj);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	static void _Write(Utf8JsonWriter writer, object obj)
	{
		if (obj == null)
		{
			writer.WriteNullValue();
		}
		else if (obj is string)
		{
			writer.WriteStringValue((string)obj);
		}
		else if (obj is bool)
		{
			writer.WriteBooleanValue((bool)obj);
		}
		else if (obj is IDictionary)
		{
			IDictionary dict = (IDictionary)obj;
			writer.WriteStartObject();
			foreach (DictionaryEntry entry in dict)
			{
				writer.WritePropertyName(entry.Key.ToString());
				_Write(writer, entry.Value);
			}
			writer.WriteEndObject();
		}
		else if (obj is IList)
		{
			writer.WriteStartArray();
			foreach (var item in (IList)obj)
				_Write(writer, item);
			writer.WriteEndArray();
		}
		else if (obj is float)
		{
			writer.WriteNumberValue((float)obj);
		}
		else if (obj is double)
		{
			writer.WriteNumberValue((double)obj);
		}
		else if (obj is int || obj is long || obj is short || obj is byte || obj is sbyte || obj is ushort || obj is uint)
		{
			writer.WriteNumberValue(Convert.ToInt64(obj, CultureInfo.InvariantCulture));
		}
		else
		{
			writer.WriteStringValue(obj.ToString());
		}
	}
}
