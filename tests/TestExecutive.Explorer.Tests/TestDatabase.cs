/*
 * Shared helpers for the test classes, which all work on one database. Reset deletes it and
 * rebuilds the schema through the pending migrations, Add saves entity graphs in a context of its
 * own, and Run and Step build unsaved entities with fixed defaults for values a test does not care
 * about. The assembly attribute below turns off xUnit's parallel running, so no two tests reset or
 * fill the database at once.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using IDEA.TestRuns.DB;
using IDEA.TestRuns.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TestExecutive.Explorer.Tests
{
    /// <summary>
    /// The tests share one database: each starts from a fresh, migrated one.
    /// </summary>
    internal static class TestDatabase
    {
        public static void Reset()
        {
            using (var context = new TestRunDatabaseService())
            {
                context.Database.EnsureDeleted();
            }
            // Rebuilding from a deleted database leaves no rows from an earlier test.
            TestRunDatabaseService.ApplyPendingMigrations();
        }

        public static void Add(params object[] entities)
        {
            using var context = new TestRunDatabaseService();
            // AddRange adds the whole graph, so testers, scripts and child steps reachable from
            // the runs are saved too. SaveChanges writes the generated keys back into the passed
            // objects, which the tests then read as Id.
            context.AddRange(entities);
            context.SaveChanges();
        }

        public static ServerTestRun Run(string script, DateTime start, bool passed, int nest = 0, string barcode = null,
            Tester tester = null, ServerScript serverScript = null)
        {
            return new ServerTestRun { ScriptName = script, Script = serverScript, Tester = tester, StartTime = start, Passed = passed, Nest = nest, Barcode = barcode };
        }

        public static ServerStepResult Step(string name, int position, params ServerStepResult[] children)
        {
            // Each step is passed, has Method "Measure" and one fixed start time. Its children are
            // stored in the order given, which need not match their Position.
            return new ServerStepResult { Step = name, Position = position, Method = "Measure", StartTime = new DateTime(2024, 3, 10), Passed = true, Children = new(children) };
        }

        /// <summary>
        /// Waits for what an async command does after its first await.
        /// </summary>
        public static async Task Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is tested before the first delay. After 60 seconds the assertion
                // fails the test instead of letting it hang.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "timed out");
                await Task.Delay(50);
            }
        }
    }
}
