// Stand-in for Unity Test Tools (UnityTest.TestResultState): the states a test result can be in.
namespace UnityTest
{
    public enum TestResultState
    {
        Success,
        Failure,
        Error,
        Ignored
    }
}
