/*
 * Backs a window that shows a single test run. CreateTestRunData must be called first: it stores
 * the run, exposes its step results as a ListCollectionView and builds the window title. The CSV
 * export command then writes that stored run to a file chosen in a save dialog, running the
 * generator on a thread-pool thread. TestRunId reads the stored run, so reading it before
 * CreateTestRunData throws a NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Data;
using IDEA.CommonModels.Export.CSV;
using IDEA.TestRuns.DB;
using IDEA.UI.Wpf.Services;
using Prism.Commands;
using Prism.Mvvm;
using Serilog;
using TestExecutive.Explorer.Properties;

namespace TestExecutive.Explorer.ViewModels
{
    public class TestRunWindowViewModel : BindableBase, ITestRunWindowViewModel
    {
        #region Fields

        private string _title = "Test run";
        private ServerTestRun _testRun;
        private ListCollectionView _run;

        #endregion Fields

        #region Properties

        public int TestRunId => _testRun.Id;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public ListCollectionView Run
        {
            get => _run;
            set => SetProperty(ref _run, value);
        }

        #endregion Properties

        #region Commands

        public DelegateCommand ExportToCSVCommand { get; set; }

        #endregion Commands

        #region Constructors

        public TestRunWindowViewModel()
        {
            // Commands
            ExportToCSVCommand = new DelegateCommand(ExportToCSV);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// A null or empty path from the dialog ends the command with only a verbose log entry.
        /// Generation runs through Task.Run, off the calling thread, and any exception, including
        /// one from the dialog, is logged.
        /// </summary>
        private async void ExportToCSV()
        {
            try
            {
                var filepath = DialogServiceWrapper.RaiseSaveFileDialog("Generate CSV", ".csv", $"Report-{DateTime.Now:dd-MMM-yyyy-hh-mm-ss}", true);

                if (string.IsNullOrEmpty(filepath))
                {
                    Log.Verbose("No path was selected for export");
                    return;
                }

                await Task.Run(() =>
                    new TestRunCSVReportGenerator(new List<ServerTestRun> { _testRun }, filepath).Generate());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while exporting test runs.");
            }
        }

        public void CreateTestRunData(ServerTestRun testRun)
        {
            if (testRun == null)
            {
                throw new ArgumentNullException(nameof(testRun));
            }

            _testRun = testRun;

            Run = new ListCollectionView(testRun.StepResults);

            // For a passed run at nest 0, the title reads ScriptName, Pass, then Nest ": 1" and
            // StartTime, joined by " - ". The serial-code part is appended only when Barcode is
            // non-empty.
            var sb = new StringBuilder();
            sb.Append(testRun.ScriptName);
            sb.Append(" - ");
            sb.Append(testRun.Passed ? Resource.Pass : Resource.Fail);
            sb.Append(" - ");
            sb.Append(Resource.Nest);
            sb.Append(": ");
            // Nest is stored zero-based, so it is shown plus one, matching the explorer's nest
            // labels.
            sb.Append(testRun.Nest + 1);
            sb.Append(" - ");
            sb.Append(testRun.StartTime);

            if (!string.IsNullOrEmpty(testRun.Barcode))
            {
                sb.Append(" - ");
                sb.Append(Resource.SerialCode);
                sb.Append(": ");
                sb.Append(testRun.Barcode);
            }

            Title = sb.ToString();
        }

        #endregion Methods
    }
}
