// Stand-in for the maker's IDEA.CommonModels CSV export: writes test runs and their steps as CSV
// rows through CsvHelper.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using IDEA.TestRuns.DB;

namespace IDEA.CommonModels.Export.CSV
{
    public class TestRunCSVReportGenerator
    {
        private readonly List<ServerTestRun> _testRuns;
        private readonly string _path;

        public TestRunCSVReportGenerator(List<ServerTestRun> testRuns, string path)
        {
            _testRuns = testRuns;
            _path = path;
        }

        /// <summary>
        /// One row per step, with its run's columns; a run without steps gets one row of its own.
        /// </summary>
        public void Generate()
        {
            var rows = _testRuns.SelectMany(tr => tr.StepResults.DefaultIfEmpty().Select(sr => new
            {
                TestRun = tr.Id,
                Script = tr.ScriptName,
                Tester = tr.Tester?.Name,
                tr.StartTime,
                Result = tr.Passed ? "PASS" : "FAIL",
                tr.Nest,
                tr.Barcode,
                sr?.Step,
                sr?.Method,
                StepStart = sr?.StartTime,
                sr?.Duration,
                sr?.Attempts,
                StepResult = sr == null ? null : sr.Passed ? "PASS" : "FAIL",
                sr?.Details,
                sr?.State,
            }));
            using var writer = new StreamWriter(_path);
            using var csv = new CsvWriter(writer, CultureInfo.InvariantCulture);
            csv.WriteRecords(rows);
        }
    }
}
