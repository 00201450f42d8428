/*
 * The two outcomes a test run can have: pass or fail.
 */
namespace TestExecutive.Explorer.Models
{
    public enum TestRunResultType
    {
        Pass,
        Fail
    }
}
