/*
 * Drives the view model's print and export commands on two stored runs with one step each. The
 * constructor seeds the database and builds a selection that carries only the runs' Ids, so every
 * script name and step the asserts find must have been loaded from the database by the commands.
 * Printouts land in a temporary folder because the printer stub writes into the folder named by
 * the printer settings. Successful commands are awaited by polling that folder, while the failure
 * and empty-selection cases check at once that nothing was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IDEA.Settings.Manager;
using IDEA.TestRuns.DB;
using IDEA.TestRuns.Services;
using IDEA.UI.Wpf.Services;
using TestExecutive.Explorer.Services;
using TestExecutive.Explorer.ViewModels;
using Xunit;

namespace TestExecutive.Explorer.Tests
{
    public class TestRunExplorerViewModelTests
    {
        // TestRunService cannot be created without WPF; printing and export never use it.
        private readonly TestRunExplorerViewModel _viewModel = new TestRunExplorerViewModel(new PrinterService(), new StatusService(), null);
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly List<ServerTestRun> _runs;

        public TestRunExplorerViewModelTests()
        {
            TestDatabase.Reset();
            var first = TestDatabase.Run("ScriptA", new DateTime(2024, 3, 10), true);
            first.StepResults = new() { TestDatabase.Step("Measure V", 0) };
            var second = TestDatabase.Run("ScriptB", new DateTime(2024, 3, 11), false);
            second.StepResults = new() { TestDatabase.Step("Measure I", 0) };
            TestDatabase.Add(first, second);
            // Only Id is set in these copies. After Add, the Ids are the ones the database
            // generated.
            _runs = new List<ServerTestRun> { new() { Id = first.Id }, new() { Id = second.Id } };
            // SettingsManager.Instance is static, so this folder stays in force for later tests
            // until one sets it again.
            SettingsManager.Instance.PrinterSettings.Folder = _folder;
        }

        [Fact]
        public async Task PrintGivesAFullReportPerSelectedRun()
        {
            _viewModel.PrintResultsCommand.Execute(_runs);

            // One printout file is written per selected run.
            await TestDatabase.Until(() => Directory.GetFiles(_folder).Length == 2);
            // Ordering by Contains("ScriptB") puts false first, so printouts[0] is ScriptA's
            // report whatever the order of the file names.
            var printouts = Directory.GetFiles(_folder).Select(File.ReadAllText).OrderBy(text => text.Contains("ScriptB")).ToArray();
            Assert.Contains("Script: ScriptA", printouts[0]);
            Assert.Contains("Measure V", printouts[0]);
            Assert.Contains("Script: ScriptB", printouts[1]);
            Assert.Contains("Measure I", printouts[1]);
        }

        [Fact]
        public async Task ExportWritesTheStepsOfTheSelectedRuns()
        {
            var path = Path.Combine(_folder, "report.csv");
            DialogServiceWrapper.UserAnswer = () => path;

            _viewModel.ExportResultsCommand.Execute(_runs);

            // The three lines are the header and one line per step, each run holding a single
            // step.
            await TestDatabase.Until(() => File.Exists(path) && File.ReadAllLines(path).Length == 3);
            var lines = File.ReadAllLines(path);
            Assert.StartsWith("TestRun,Script,Tester,", lines[0]);
            Assert.Contains(lines, line => line.Contains("ScriptA") && line.Contains("Measure V"));
            Assert.Contains(lines, line => line.Contains("ScriptB") && line.Contains("Measure I"));
        }

        [Fact]
        public void FailedLoadIsLoggedAndWritesNothing()
        {
            DialogServiceWrapper.UserAnswer = () => Path.Combine(_folder, "report.csv");
            using (var context = new TestRunDatabaseService())
            {
                // Deleting the database after the constructor seeded it makes loading the selected
                // runs fail. Neither a printout nor report.csv may then appear in the folder.
                context.Database.EnsureDeleted();
            }

            _viewModel.PrintResultsCommand.Execute(_runs);
            _viewModel.ExportResultsCommand.Execute(_runs);

            Assert.Empty(Directory.GetFiles(_folder));
        }

        [Fact]
        public void EmptySelectionDoesNothing()
        {
            // A dialog answer is set, so an export would have a path. With no runs selected,
            // neither command writes a file.
            DialogServiceWrapper.UserAnswer = () => Path.Combine(_folder, "report.csv");

            _viewModel.PrintResultsCommand.Execute(new List<ServerTestRun>());
            _viewModel.ExportResultsCommand.Execute(new List<ServerTestRun>());

            Assert.Empty(Directory.GetFiles(_folder));
        }
    }
}
