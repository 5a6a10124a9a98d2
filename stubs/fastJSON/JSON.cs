// Stand-in for fastJSON (JSON.Parse): hands the parsing on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace fastJSON
{
	public static class JSON
	{
		/// <summary>
		/// Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, integers long,
		/// other numbers double; text that is not JSON throws.
		/// </summary>
		public static object Parse(string json)
		{
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				return _ToObject(document.RootElement);
			}
		}

		static object _ToObject(JsonElement element)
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
	}
}
