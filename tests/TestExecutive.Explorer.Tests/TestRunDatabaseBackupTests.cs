/*
 * Runs the database backup and restore commands end to end. Their file dialog is answered with a
 * path through DialogServiceWrapper.UserAnswer, and each test waits until the status service is no
 * longer busy. Each test resets the database first, then checks the final status message and which
 * runs remain, read in insert order. The cases are a backup-then-restore round trip, restoring an
 * old-format dump that must be converted and migrated, and cancelled dialogs or a file that is not
 * a recognised dump.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IDEA.TestRuns.Services;
using IDEA.UI.Wpf.Services;
using TestExecutive.Explorer.Models;
using TestExecutive.Explorer.Properties;
using TestExecutive.Explorer.Services;
using TestExecutive.Explorer.Utilities;
using Xunit;

namespace TestExecutive.Explorer.Tests
{
    public class TestRunDatabaseBackupTests
    {
        private readonly TestRunDatabaseBackupService _service = new TestRunDatabaseBackupService(new StatusService());
        /// <summary>
        /// xUnit creates a new instance per test, so each test writes into its own temporary
        /// folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        private async Task Execute(Prism.Commands.DelegateCommand command, string path)
        {
            DialogServiceWrapper.UserAnswer = () => path;
            command.Execute();
            // Polling IsBusy rather than awaiting the command lets the test wait for the work the
            // command goes on doing after Execute returns.
            await TestDatabase.Until(() => !_service.StatusService.IsBusy);
        }

        private static string[] Scripts()
        {
            using var context = new TestRunDatabaseService();
            return context.TestRuns.OrderBy(tr => tr.Id).Select(tr => tr.ScriptName).ToArray();
        }

        [Fact]
        public async Task RestoreBringsBackWhatTheBackupHeld()
        {
            TestDatabase.Reset();
            TestDatabase.Add(TestDatabase.Run("Kept", new DateTime(2024, 3, 10), true));
            var path = Path.Combine(_folder, "backup.sql");

            await Execute(_service.BackupDatabaseCommand, path);
            Assert.Equal(Resource.DbBackupComplete, _service.StatusService.Status);
            // This run is added after the backup. Its absence after the restore shows that the
            // restore replaces the database contents rather than merging into them.
            TestDatabase.Add(TestDatabase.Run("Added later", new DateTime(2024, 3, 11), true));
            await Execute(_service.RestoreDatabaseCommand, path);

            Assert.Equal(Resource.DbRestoreComplete, _service.StatusService.Status);
            Assert.Equal(new[] { "Kept" }, Scripts());
        }

        [Fact]
        public async Task OldFormatDumpIsConvertedAndMigrated()
        {
            TestDatabase.Reset();

            await Execute(_service.RestoreDatabaseCommand, Path.GetFullPath("old-format-dump.sql"));

            Assert.Equal(Resource.DbRestoreComplete, _service.StatusService.Status);
            var runs = await TestRunExtractionUtilities.LoadFilteredTestRunsAsync(new TestRunFilter { DateFrom = new DateTime(2020, 1, 1), DateTo = new DateTime(2021, 1, 1) });
            // The 2020 range returns both runs in the order the extraction query sorts them, so
            // runs[1] is ScriptA. Its steps then show that a set State and a null one both come
            // through the conversion.
            Assert.Equal(new[] { ("ScriptB", "Local", false, 1), ("ScriptA", "Local", true, 0) },
                runs.Select(tr => (tr.Script.Name, tr.Tester.Name, tr.Passed, tr.Nest.Value)));
            var steps = (await TestRunExtractionUtilities.LoadTestRunAsync(runs[1].Id)).StepResults;
            Assert.Equal(new[] { ("Root A", null), ("Measure V", "StateX"), ("Measure I", null) }, steps.Select(sr => (sr.Step, sr.State)));
        }

        [Fact]
        public async Task UnrecognisedFileOrCancelledDialogLeavesTheDatabase()
        {
            TestDatabase.Reset();
            TestDatabase.Add(TestDatabase.Run("Kept", new DateTime(2024, 3, 10), true));
            var path = Path.Combine(_folder, "notes.sql");
            File.WriteAllText(path, "SELECT 1;\n");

            // A null answer stands for a cancelled dialog: neither command sets a status, so
            // Status is still null afterwards.
            await Execute(_service.RestoreDatabaseCommand, null);
            await Execute(_service.BackupDatabaseCommand, null);
            Assert.Null(_service.StatusService.Status);
            // A file holding only a SELECT is not a recognised dump: the restore reports
            // ErrorDuringDbOperation and the stored run is left in place.
            await Execute(_service.RestoreDatabaseCommand, path);

            Assert.Equal(Resource.ErrorDuringDbOperation, _service.StatusService.Status);
            Assert.Equal(new[] { "Kept" }, Scripts());
        }
    }
}
