using System.Collections;

namespace Telreto.ObjectMapper
{
	/// <summary>
	/// Applies data over an existing object.
	/// </summary>
	public class CollectionObjectOperator
	{
		/// <summary>
		/// Only the [MappingField] fields whose keys the source names are replaced; the others,
		/// Required or not, keep their values.
		/// </summary>
		public void Merge(object target, IDictionary source)
		{
			CollectionObjectMapper mapper = new CollectionObjectMapper();
			foreach (var mappingField in CollectionObjectMapper.GetMappingFields(target.GetType()))
			{
				string key = mappingField.Value.Key;
				if (!source.Contains(key))
					continue;

				mapper.PushKeyToKeyStack(key);
				mappingField.Key.SetValue(target, mapper.Unmarshall(mappingField.Key.FieldType, source[key]));
				mapper.PopFromKeyStack();
			}
		}
	}
}
