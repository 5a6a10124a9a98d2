// Stand-in for Unity Test Tools' UnityTest.TestResultState (the outcome of a test), which the
// repository's ITestResult.cs names. No code uses its values, so it declares none.
namespace UnityTest
{
	public enum TestResultState
	{
	}
}
