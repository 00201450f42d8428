/*
 * Loads test runs from the test run database, and each call opens and disposes its own database
 * service context. The id-based loaders include tester, script and step results, with each step's
 * children ordered by Position. They then replace each run's StepResults with a depth-first list
 * that starts at the step with no ParentId. The filtered loader instead builds one predicate from
 * a TestRunFilter, adding each optional condition with And, and returns runs without step results.
 */
using IDEA.Extensions;
using IDEA.Extensions.Predicate;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TestExecutive.Explorer.Models;

namespace TestExecutive.Explorer.Utilities
{
    public static class TestRunExtractionUtilities
    {
        /// <summary>
        /// Returns null when no run has that id, and OrderStepResultList skips a null run.
        /// </summary>
        public static async Task<IDEA.TestRuns.DB.ServerTestRun> LoadTestRunAsync(int testRunId)
        {
            using (var context = new IDEA.TestRuns.Services.TestRunDatabaseService())
            {
                // The OrderBy inside ThenInclude sorts each Children collection by Position as it
                // loads, and the depth-first flattening below follows that order.
                var testRun = await context.TestRuns.Where(tr => tr.Id.Equals( testRunId ))
                                                    .Include(x => x.Tester)
                                                    .Include(x => x.Script)
                                                    .Include(x => x.StepResults)
                                                        .ThenInclude(x => x.Children.OrderBy(sr => sr.Position))
                                                    .FirstOrDefaultAsync();
                OrderStepResultList(testRun);
                return testRun;
            }
        }

        /// <summary>
        /// Synchronous twin of LoadTestRunAsync, with the same query and ordering.
        /// </summary>
        public static IDEA.TestRuns.DB.ServerTestRun LoadTestRun(int testRunId)
        {
            using (var context = new IDEA.TestRuns.Services.TestRunDatabaseService())
            {
                var testRun = context.TestRuns.Where(tr => tr.Id.Equals(testRunId))
                                                    .Include(x => x.Tester)
                                                    .Include(x => x.Script)
                                                    .Include(x => x.StepResults)
                                                        .ThenInclude(x => x.Children.OrderBy(sr => sr.Position))
                                                    .FirstOrDefault();
                OrderStepResultList(testRun);
                return testRun;
            }
        }


        /// <summary>
        /// Ids with no matching run are simply absent from the list, and the flags decide through
        /// When which navigations are included.
        /// </summary>
        public static async Task<List<IDEA.TestRuns.DB.ServerTestRun>> LoadTestRunAsync( ICollection<int> testRunIds, bool loadTester = true, bool loadScript = true, bool loadStepResults = true )
        {
            using (var context = new IDEA.TestRuns.Services.TestRunDatabaseService())
            {
                var testRuns = await context.TestRuns.Where(tr => testRunIds.Contains(tr.Id))
                                                     .When(loadTester, trs => trs.Include(tr => tr.Tester))
                                                     .When(loadScript, trs => trs.Include(tr => tr.Script))
                                                     .When(loadStepResults, trs => trs.Include(tr => tr.StepResults)
                                                                                      .ThenInclude(x => x.Children.OrderBy(sr => sr.Position)))
                                                     .ToListAsync();
                OrderStepResultList(testRuns);
                return testRuns;
            }
        }

        public static List<IDEA.TestRuns.DB.ServerTestRun> LoadTestRuns(ICollection<int> testRunIds, bool loadTester = true, bool loadScript = true, bool loadStepResults = true)
        {
            using (var context = new IDEA.TestRuns.Services.TestRunDatabaseService())
            {
                var testRuns = context.TestRuns.Where(tr => testRunIds.Contains(tr.Id))
                                                     .When(loadTester, trs => trs.Include(tr => tr.Tester))
                                                     .When(loadScript, trs => trs.Include(tr => tr.Script))
                                                     .When(loadStepResults, trs => trs.Include(tr => tr.StepResults)
                                                                                      .ThenInclude(x => x.Children.OrderBy(sr => sr.Position)))
                                                     .ToList();
                OrderStepResultList(testRuns);
                return testRuns;
            }
        }

        /// <summary>
        /// Applies the same flattening to every run in the list.
        /// </summary>
        private static void OrderStepResultList(IEnumerable<IDEA.TestRuns.DB.ServerTestRun> testRuns)
        {
            foreach (var tr in testRuns)
                tr.StepResults = GetOrderedList(tr);
        }

        private static void OrderStepResultList(IDEA.TestRuns.DB.ServerTestRun testRun)
        {
            if (testRun == null)
                return;
            testRun.StepResults = GetOrderedList(testRun);
        }

        /// <summary>
        /// Takes the first step without a ParentId as the root and lists it followed by its
        /// descendants, depth-first. For a root R whose children are A (which has child B) and C,
        /// the list is R, A, B, C. If no step lacks a ParentId, the steps come back unchanged in
        /// their loaded order. Only that first root's subtree is kept.
        /// </summary>
        private static List<IDEA.TestRuns.DB.ServerStepResult> GetOrderedList(IDEA.TestRuns.DB.ServerTestRun testRun)
        {
            var parent = testRun.StepResults.FirstOrDefault(sr => !sr.ParentId.HasValue);
            if (parent == null)
                return testRun.StepResults.ToList();
            var list = new List<IDEA.TestRuns.DB.ServerStepResult>() { parent };
            AppendChildrenToList(ref list, parent);
            return list;
        }

        /// <summary>
        /// Pre-order recursion: each child is added before its own children, in the order its
        /// Children collection holds them, and a null or empty Children collection ends that
        /// branch.
        /// </summary>
        private static void AppendChildrenToList(ref List<IDEA.TestRuns.DB.ServerStepResult> container, IDEA.TestRuns.DB.ServerStepResult parent)
        {
            if (parent == null)
                return;
            if (parent.Children == null || !parent.Children.Any())
                return;
            foreach (var sr in parent.Children)
            {
                container.Add(sr);
                AppendChildrenToList(ref container, sr);
            }
        }

        public static async Task<List<IDEA.TestRuns.DB.ServerTestRun>> LoadFilteredTestRunsAsync( TestRunFilter filterSet, bool orderByDateDescending = true )
        {
            using (var context = new IDEA.TestRuns.Services.TestRunDatabaseService())
            {
                // Loading all testers and scripts into this context lets EF Core fix up the Tester
                // and Script navigations of the tracked runs returned below without Include.
                await context.Testers.LoadAsync();
                await context.Scripts.LoadAsync();
                // Both date bounds are exclusive, so a run starting exactly at DateFrom or DateTo
                // is not matched.
                System.Linq.Expressions.Expression<Func<IDEA.TestRuns.DB.ServerTestRun, bool>> predicate = trun => trun.StartTime > filterSet.DateFrom && trun.StartTime < filterSet.DateTo;

                if (filterSet.ScriptId.HasValue)
                    predicate = predicate.And(trun => trun.ScriptId.Equals(filterSet.ScriptId));

                if (filterSet.TesterId.HasValue)
                    predicate = predicate.And(trun => trun.TesterId.Equals(filterSet.TesterId));

                // This is a substring match, so a filter of 12 matches any barcode containing 12.
                if (!string.IsNullOrEmpty(filterSet.Barcode))
                    predicate = predicate.And(trun => trun.Barcode.Contains(filterSet.Barcode));

                if (filterSet.ResultType.HasValue)
                {
                    // Fail maps to Passed false, and every other result type maps to Passed true.
                    bool targetPassed = !(filterSet.ResultType.HasValue && filterSet.ResultType == TestRunResultType.Fail);
                    predicate = predicate.And(trun => trun.Passed.Equals(targetPassed));
                }

                if (filterSet.Nest.HasValue)
                    predicate = predicate.And(trun => trun.Nest == filterSet.Nest);

                // When ordering is requested, the newest runs come first and ties are broken by
                // ascending Nest. Otherwise the order is whatever the database returns.
                var results = await context.TestRuns.Where(predicate)
                                                    .When(orderByDateDescending, trs => trs.OrderByDescending(tr => tr.StartTime)
                                                                                           .ThenBy(tr => tr.Nest))
                                                    .ToListAsync();

                return results;            
            }
        }


    }
}
