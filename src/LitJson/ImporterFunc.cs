/*
 * Delegates that convert an input value, one untyped and one with both types fixed.
 */
namespace LitJson
{
	internal delegate object ImporterFunc (object input);
	public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
