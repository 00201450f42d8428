/*
 * Builds the global pass/fail figures from every test run in the database: counts per script,
 * overall totals with a yield, and counts per month over a window of recent months.
 * LoadStatisticsAsync runs two grouped queries without change tracking, then sorts the scripts and
 * fills in the months in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IDEA.TestRuns.Services;
using Microsoft.EntityFrameworkCore;
using TestExecutive.Explorer.Models;

namespace TestExecutive.Explorer.Helpers
{
    /// <summary>
    /// Computes the global statistics on the database through the given context.
    /// </summary>
    public class TestRunStatisticsHelper
    {
        private readonly TestRunDatabaseService _context;
        /// <summary>
        /// Size of the month window, counting the current month; zero or less leaves the month map
        /// empty.
        /// </summary>
        private readonly int _maxMonths;

        public TestRunStatisticsHelper(TestRunDatabaseService context, int maxMonths)
        {
            _context = context;
            _maxMonths = maxMonths;
        }

        public async Task<TestRunStatistics> LoadStatisticsAsync()
        {
            var testRuns = _context.TestRuns.AsNoTracking();

            var scripts = await testRuns.GroupBy(tr => tr.ScriptName)
                                        .Select(g => new TestRunScriptPassFailData(g.Key, g.Count(), g.Count(tr => tr.Passed), g.Count(tr => !tr.Passed)))
                                        .ToListAsync();
            // Runs descending, then name, so scripts with equal counts come out in alphabetical
            // order.
            scripts = scripts.OrderByDescending(s => s.Total).ThenBy(s => s.ScriptName).ToList();

            int passed = scripts.Sum(s => s.Passed);
            int failed = scripts.Sum(s => s.Failed);
            int total = passed + failed;
            // Percentage passed: 45 passed of 60 gives 75.0, and no runs at all gives 0 instead of
            // a division by zero.
            double yield = total == 0 ? 0 : passed * 100d / total;

            // The current month and the months before it, each listed even without runs.
            var now = DateTime.Now;
            // Steps back _maxMonths - 1 months from the first day of the current month; with 3,
            // the window is the current month and the two before it.
            var firstMonth = new DateTime(now.Year, now.Month, 1).AddMonths(1 - _maxMonths);
            var months = await testRuns.Where(tr => tr.StartTime >= firstMonth)
                                       .GroupBy(tr => new { tr.StartTime.Year, tr.StartTime.Month })
                                       .Select(g => new { g.Key.Year, g.Key.Month, Passed = g.Count(tr => tr.Passed), Failed = g.Count(tr => !tr.Passed) })
                                       .ToListAsync();
            var timeStatistics = new SortedDictionary<DateTime, PassFailData>();
            // Adds exactly _maxMonths consecutive months from firstMonth, with zero counts where
            // no group was found, so months without runs still appear. Groups later than the
            // current month are fetched but never added.
            for (var month = firstMonth; timeStatistics.Count < _maxMonths; month = month.AddMonths(1))
            {
                var found = months.FirstOrDefault(m => m.Year == month.Year && m.Month == month.Month);
                timeStatistics.Add(month, new PassFailData(found?.Passed ?? 0, found?.Failed ?? 0));
            }

            return new TestRunStatistics(passed, failed, total, yield, scripts, timeStatistics);
        }
    }
}
