/*
 * Kinds of JSON value: object, array, string, three numeric kinds, boolean, or none.
 */
namespace LitJson
{
	public enum JsonType {
		None,

		Object,
		Array,
		String,
		Int,
		Long,
		Double,
		Boolean
	}
}
