using System;

namespace Telreto.ObjectMapper
{
	/// <summary>
	/// Marks a class the mapper may build from a dictionary or flatten into one; only its
	/// [MappingField] fields take part.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class MappableAttribute : Attribute
	{
	}
}
