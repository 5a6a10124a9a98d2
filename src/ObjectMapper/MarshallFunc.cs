/*
 * Converts an object for output, given the CollectionObjectMapper doing the mapping.
 */
namespace Telreto.ObjectMapper
{
	public delegate object MarshallFunc(CollectionObjectMapper mapper, object obj);
}
