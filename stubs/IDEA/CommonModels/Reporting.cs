// Stand-in for the maker's IDEA.CommonModels reporting: a test run's printable text report, and
// the printer's interface.
using System.Text;
using IDEA.TestRuns.DB;

namespace IDEA.CommonModels.Interfaces
{
    public interface IPrinterService
    {
        void Print(string text);
    }
}

namespace IDEA.CommonModels.Reporting
{
    public enum TestRunPrintMode
    {
        Normal,
        Full
    }

    public class TestRunReport
    {
        public TestRunReport(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public bool IsEmpty => string.IsNullOrWhiteSpace(Text);
    }

    public static class TestRunReportExtensions
    {
        /// <summary>
        /// The run's summary; Full mode adds a line per step, in the run's step order.
        /// </summary>
        public static TestRunReport GenerateTestRunReport(this ServerTestRun testRun, TestRunPrintMode normalMode, Tester tester)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Test run: {testRun.Id}");
            sb.AppendLine($"Script: {testRun.ScriptName}");
            sb.AppendLine($"Tester: {tester?.Name}");
            sb.AppendLine($"Start: {testRun.StartTime}");
            sb.AppendLine($"Result: {(testRun.Passed ? "PASS" : "FAIL")}");
            sb.AppendLine($"Nest: {testRun.Nest + 1}");
            sb.AppendLine($"Barcode: {testRun.Barcode}");
            if (normalMode == TestRunPrintMode.Full)
            {
                foreach (var step in testRun.StepResults)
                {
                    sb.AppendLine($"{step.Step}\t{step.Method}\t{(step.Passed ? "PASS" : "FAIL")}\t{step.Duration} s\t{step.Details}");
                }
            }
            return new TestRunReport(sb.ToString());
        }
    }
}
