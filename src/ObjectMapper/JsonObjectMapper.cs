namespace Telreto.ObjectMapper
{
	/// <summary>
	/// JSON text to mapped objects and back, through MiniJson and CollectionObjectMapper.
	/// </summary>
	public static class JsonObjectMapper
	{
		public static string Serialize(object obj)
		{
			return MiniJson.Serialize(new CollectionObjectMapper().Marshall(obj));
		}

		/// <summary>
		/// Null when the text is not JSON, is JSON null, or its root cannot be mapped to T.
		/// </summary>
		public static T Deserialize<T>(string json)
		{
			object data = MiniJson.Deserialize(json);
			if (data == null)
				return default(T);

			object result = new CollectionObjectMapper().Unmarshall(typeof(T), data);
			if (result == null)
				return default(T);

			return (T)result;
		}
	}
}
