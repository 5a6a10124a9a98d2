/*
 * Converts an input object to the requested Type, given the CollectionObjectMapper in use.
 */
using System;

namespace Telreto.ObjectMapper
{
	public delegate object UnmarshallFunc(CollectionObjectMapper mapper, Type type, object obj);
}
