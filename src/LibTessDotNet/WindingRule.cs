/*
 * Rules choosing which regions count as inside, based on their winding number.
 */
namespace LibTessDotNet
{
	public enum WindingRule
	{
		EvenOdd = 0,
		NonZero,
		Positive,
		Negative,
		AbsGeqTwo
	}
}
