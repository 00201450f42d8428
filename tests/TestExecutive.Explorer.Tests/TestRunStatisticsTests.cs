/*
 * Seeds a freshly reset test database with five runs of three scripts, dated this month, last
 * month and eight months ago, then loads statistics with a six-month window and checks the totals,
 * the per-script counts and the monthly buckets.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IDEA.TestRuns.Services;
using TestExecutive.Explorer.Helpers;
using TestExecutive.Explorer.Models;
using Xunit;

namespace TestExecutive.Explorer.Tests
{
    public class TestRunStatisticsTests
    {
        [Fact]
        public async Task StatisticsCountAllRunsAndTheLastMonths()
        {
            // Clearing the database first keeps rows from other tests out of the counts.
            TestDatabase.Reset();
            // Midnight on the first day of the month, so the runs placed one to three hours later
            // stay in this month.
            var thisMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            TestDatabase.Add(
                TestDatabase.Run("Big", thisMonth.AddHours(1), true),
                TestDatabase.Run("Big", thisMonth.AddHours(2), true),
                TestDatabase.Run("Big", thisMonth.AddHours(3), false),
                TestDatabase.Run("Small", thisMonth.AddMonths(-1), false),
                TestDatabase.Run("Old", thisMonth.AddMonths(-8), true));

            using var context = new TestRunDatabaseService();
            var statistics = await new TestRunStatisticsHelper(context, 6).LoadStatisticsAsync();

            // The yield of 60 is 3 passes out of 5 runs, which includes the run from eight months
            // ago.
            Assert.Equal((3, 2, 5, 60d), (statistics.Passed, statistics.Failed, statistics.Total, statistics.Yield));
            Assert.Equal(new[] { new TestRunScriptPassFailData("Big", 3, 2, 1), new("Old", 1, 1, 0), new("Small", 1, 0, 1) },
                statistics.OrderedScriptsStatistics);
            Assert.Equal(Enumerable.Range(-5, 6).Select(m => thisMonth.AddMonths(m)), statistics.TimeStatistics.Keys);
            // The last two buckets are last month, with the failing Small run, and this month,
            // with Big's two passes and one fail.
            Assert.Equal(new[] { new PassFailData(0, 1), new PassFailData(2, 1) }, statistics.TimeStatistics.Values.TakeLast(2));
            Assert.All(statistics.TimeStatistics.Values.SkipLast(2), m => Assert.Equal(new PassFailData(0, 0), m));
        }
    }
}
