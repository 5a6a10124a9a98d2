namespace Telreto.ObjectMapper
{
	/// <summary>
	/// Maps already parsed data; each call uses its own mapper, so error paths start empty.
	/// </summary>
	public static class ObjectMapperHelper
	{
		/// <summary>
		/// Null (default) when the data cannot be mapped to T.
		/// </summary>
		public static T Unmarshall<T>(object data)
		{
			object result = new CollectionObjectMapper().Unmarshall(typeof(T), data);
			if (result == null)
				return default(T);

			return (T)result;
		}

		public static object Marshall(object obj)
		{
			return new CollectionObjectMapper().Marshall(obj);
		}
	}
}
