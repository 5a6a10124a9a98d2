// Stand-in for fastJSON (JSON.Parse): hands the parsing on to System.Text.Json, with the shapes of
// the MiniJson stand-in.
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
				return MiniJson._ToObject(document.RootElement);
			}
		}
	}
}
