/*
 * Marks whether a mapped field must be present or may be left out.
 */
namespace Telreto.ObjectMapper
{
	public enum MappingFieldOption
	{
		Required, Optional
	}
}
