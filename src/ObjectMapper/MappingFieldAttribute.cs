using System;

namespace Telreto.ObjectMapper
{
	/// <summary>
	/// Names the data key of a field of any access; fields inherited from base classes count too.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class MappingFieldAttribute : Attribute
	{
		string _key;
		MappingFieldOption _option;

		public MappingFieldAttribute(string key, MappingFieldOption option)
		{
			_key = key;
			_option = option;
		}

		public string Key { get { return _key; } }
		public MappingFieldOption Option { get { return _option; } }
	}
}
