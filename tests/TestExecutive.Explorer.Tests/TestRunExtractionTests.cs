/*
 * Checks the two queries of TestRunExtractionUtilities against runs stored just before. The first
 * is the filter, with each criterion applied one at a time on top of a date range, and its
 * ordering. The second loads one run with its step tree flattened. The Ids used in the filters are
 * those the database generated on Add.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IDEA.TestRuns.DB;
using TestExecutive.Explorer.Models;
using TestExecutive.Explorer.Utilities;
using Xunit;

namespace TestExecutive.Explorer.Tests
{
    public class TestRunExtractionTests
    {
        [Fact]
        public async Task FilterAppliesEachCriterionAndOrdersNewestFirstThenNest()
        {
            TestDatabase.Reset();
            var from = new DateTime(2024, 3, 1);
            var to = new DateTime(2024, 4, 1);
            var (t1, t2) = (new Tester { Name = "T1", SerialNo = "1", ProdLine = "L" }, new Tester { Name = "T2", SerialNo = "2", ProdLine = "L" });
            var (s1, s2) = (new ServerScript { Name = "S1" }, new ServerScript { Name = "S2" });
            // Five runs are stored: two S1 runs on 10 March with nest 1 and 0, one S2 run on 12
            // March, and two S2 runs placed exactly on the range's start and end.
            TestDatabase.Add(
                TestDatabase.Run("S1", new DateTime(2024, 3, 10), false, 1, "AB-200", t1, s1),
                TestDatabase.Run("S1", new DateTime(2024, 3, 10), true, 0, "AB-100", t1, s1),
                TestDatabase.Run("S2", new DateTime(2024, 3, 12), true, 0, "XY-300", t2, s2),
                TestDatabase.Run("S2", from, true, 0, "AB-400", t2, s2),
                TestDatabase.Run("S2", to, true, 0, "AB-500", t2, s2));
            var all = new TestRunFilter { DateFrom = from, DateTo = to };

            async Task<string[]> Barcodes(TestRunFilter filter) =>
                (await TestRunExtractionUtilities.LoadFilteredTestRunsAsync(filter)).Select(tr => tr.Barcode).ToArray();

            // The runs at from and to are both left out, so neither bound takes a run at exactly
            // that time. XY-300 (12 March) comes first, then the two 10 March runs with nest 0
            // before nest 1, although AB-200 was stored first.
            Assert.Equal(new[] { "XY-300", "AB-100", "AB-200" }, await Barcodes(all));
            Assert.Equal(new[] { "AB-100", "AB-200" }, await Barcodes(all with { Barcode = "AB" }));
            // TestRunFilter is a record, so with copies the range and changes one criterion. Only
            // XY-300 remains for S2, since the other S2 runs fall outside the range.
            Assert.Equal(new[] { "XY-300" }, await Barcodes(all with { ScriptId = s2.Id }));
            Assert.Equal(new[] { "AB-100", "AB-200" }, await Barcodes(all with { TesterId = t1.Id }));
            Assert.Equal(new[] { "AB-200" }, await Barcodes(all with { Nest = 1 }));
            Assert.Equal(new[] { "AB-200" }, await Barcodes(all with { ResultType = TestRunResultType.Fail }));
            // Pass keeps the two passed runs within the range, in the same order as without the
            // criterion.
            Assert.Equal(new[] { "XY-300", "AB-100" }, await Barcodes(all with { ResultType = TestRunResultType.Pass }));
            var run = (await TestRunExtractionUtilities.LoadFilteredTestRunsAsync(all with { Barcode = "XY" })).Single();
            // The returned run comes with its Tester and Script loaded.
            Assert.Equal(("T2", "S2"), (run.Tester.Name, run.Script.Name));
        }

        [Fact]
        public async Task OpenedRunHasItsStepsDepthFirstByPosition()
        {
            TestDatabase.Reset();
            var c = TestDatabase.Step("C", 0);
            var d = TestDatabase.Step("D", 1);
            var b = TestDatabase.Step("B", 0, c);
            var a = TestDatabase.Step("A", 0, d, b);
            var run = TestDatabase.Run("S1", new DateTime(2024, 3, 10), true);
            // A's children are D (Position 1) and B (Position 0), and B holds C. The run's own
            // list holds all four in yet another order.
            run.StepResults = new() { a, d, b, c };
            TestDatabase.Add(run);

            var opened = await TestRunExtractionUtilities.LoadTestRunAsync(run.Id);

            // The steps come depth first with siblings by Position: A, then B and its child C,
            // then D.
            Assert.Equal(new[] { "A", "B", "C", "D" }, opened.StepResults.Select(sr => sr.Step));
            // This is the only run stored, so no run has run.Id + 1, and the load gives null.
            Assert.Null(await TestRunExtractionUtilities.LoadTestRunAsync(run.Id + 1));
        }
    }
}
