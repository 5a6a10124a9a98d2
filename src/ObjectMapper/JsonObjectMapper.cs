namespace Telreto.ObjectMapper
{
	/// <summary>
	/// JSON text to mapped objects and back, through MiniJson and ObjectMapperHelper.
	/// </summary>
	public static class JsonObjectMapper
	{
		public static string Serialize(object obj)
		{
			return MiniJson.Serialize(ObjectMapperHelper.Marshall(obj));
		}

		/// <summary>
		/// Null when the text is not JSON, is JSON null, or its root cannot be mapped to T.
		/// </summary>
		public static T Deserialize<T>(string json)
		{
			return ObjectMapperHelper.Unmarshall<T>(MiniJson.Deserialize(json));
		}
	}
}
