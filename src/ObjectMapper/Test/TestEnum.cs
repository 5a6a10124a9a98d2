/*
 * Two-value enum with default internal access, so it is visible only within its assembly.
 */
namespace Telreto.ObjectMapper.Test
{
	enum TestEnum
	{
		TestA, TestB
	}
}
