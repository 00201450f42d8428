using IDEA.TestRuns.DB;

namespace TestExecutive.Explorer.ViewModels
{
    /// <summary>
    /// The view model of a test run window, as TestRunService fills and tracks it.
    /// </summary>
    public interface ITestRunWindowViewModel
    {
        int TestRunId { get; }

        void CreateTestRunData(ServerTestRun testRun);
    }
}
