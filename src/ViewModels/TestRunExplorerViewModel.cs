/*
 * View model for a test-run explorer screen. The user sets date, barcode, script, tester, nest and
 * result-type filters, and the query command turns them into a TestRunFilter. It then loads the
 * matching runs asynchronously, shows them through a ListCollectionView, and refreshes pass/fail
 * statistics and a two-slice pie chart. The open, export and print commands receive the view's
 * selected items as an untyped enumerable, reload the full runs by id, and pass them to
 * TestRunService, a CSV report generator or PrinterService. Clearing resets the list, the
 * statistics and the chart values to zero. The asynchronous handlers log their errors instead of
 * rethrowing them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Data;
using IDEA.CommonModels;
using IDEA.CommonModels.Export.CSV;
using IDEA.CommonModels.Reporting;
using IDEA.CommonModels.Statistics;
using IDEA.CommonModels.Statistics.Interfaces;
using IDEA.MVVM;
using IDEA.TestRuns.DB;
using IDEA.UI.Wpf.Services;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Prism.Commands;
using Prism.Mvvm;
using Serilog;
using SkiaSharp;
using TestExecutive.Explorer.Models;
using TestExecutive.Explorer.Properties;
using TestExecutive.Explorer.Services;
using TestExecutive.Explorer.Utilities;

namespace TestExecutive.Explorer.ViewModels
{
    /// <summary>
    /// Derives from Prism's BindableBase, so each setter that goes through SetProperty raises
    /// PropertyChanged only when the value actually changes.
    /// </summary>
    public class TestRunExplorerViewModel : BindableBase
    {
        #region Fields

        /// <summary>
        /// Number of nest choices offered in AvailableNests, with zero-based indices 0 to 9 in
        /// Context and labels "1" to "10".
        /// </summary>
        private const int _maxNestsToFilter = 10;

        // Statistics and chart data
        private readonly ObservableValue _passed;
        /// <summary>
        /// Together with _passed, this is the single value plotted by one pie slice. Both fields
        /// are readonly, so the series keep referencing the same instances, and the counts change
        /// only through Value.
        /// </summary>
        private readonly ObservableValue _failed;

        // Filters
        private DateTime _dateFrom;
        private DateTime _dateTo;
        private string _barcode;
        private int _nest;
        private ServerScript _selectedScript;
        private Tester _selectedTester;
        private List<ObjectWrapperModel> _resultTypes;
        /// <summary>
        /// The selected wrapper's Context holds a TestRunResultType, which QueryDbTask reads back
        /// with an as-cast, so a null selection adds no result-type criterion.
        /// </summary>
        private ObjectWrapperModel _selectedResultType;
        private List<ObjectWrapperModel> _availableNests;
        /// <summary>
        /// The selected wrapper's Context holds a zero-based int nest index, and a null selection
        /// leaves the nest criterion unset.
        /// </summary>
        private ObjectWrapperModel _selectedNest;

        // Other
        private ListCollectionView _testRuns;
        private ObservableCollection<ISeries> _series;
        private PassFailStatistics _passFailStatistics;

        #endregion Fields

        #region Properties

        public DateTime DateFrom
        {
            get => _dateFrom;
            set => SetProperty(ref _dateFrom, value);
        }

        public DateTime DateTo
        {
            get => _dateTo;
            set => SetProperty(ref _dateTo, value);
        }

        public string Barcode
        {
            get => _barcode;
            set => SetProperty(ref _barcode, value);
        }

        public int Nest
        {
            get => _nest;
            set => SetProperty(ref _nest, value);
        }

        public ServerScript SelectedScript
        {
            get => _selectedScript;
            set => SetProperty(ref _selectedScript, value);
        }

        public Tester SelectedTester
        {
            get => _selectedTester;
            set => SetProperty(ref _selectedTester, value);
        }

        public List<ObjectWrapperModel> ResultTypes
        {
            get => _resultTypes;
            set => SetProperty(ref _resultTypes, value);
        }

        public ObjectWrapperModel SelectedResultType
        {
            get => _selectedResultType;
            set => SetProperty(ref _selectedResultType, value);
        }

        public List<ObjectWrapperModel> AvailableNests
        {
            get => _availableNests;
            set => SetProperty(ref _availableNests, value);
        }

        public ObjectWrapperModel SelectedNest
        {
            get => _selectedNest;
            set => SetProperty(ref _selectedNest, value);
        }

        /// <summary>
        /// Replaced by a new view on every query and set to null on clear, so bindings receive a
        /// new view instead of item change notifications.
        /// </summary>
        public ListCollectionView TestRuns
        {
            get => _testRuns;
            set => SetProperty(ref _testRuns, value);
        }

        public ObservableCollection<ISeries> Series
        {
            get => _series;
            set => SetProperty(ref _series, value);
        }

        public PassFailStatistics PassFailStatistics
        {
            get => _passFailStatistics;
            set => SetProperty(ref _passFailStatistics, value);
        }

        public PrinterService PrinterService { get; }

        public StatusService StatusService { get; }

        public TestRunService TestRunService { get; }

        public DelegateCommand QueryDBCommand { get; set; }

        public DelegateCommand ClearResultsCommand { get; set; }

        public DelegateCommand<object> PrintResultsCommand { get; set; }

        public DelegateCommand<object> ExportResultsCommand { get; set; }

        public DelegateCommand<object> OpenTestRunCommand { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// PassFailStatistics must be created before _passed and _failed, because their initial
        /// values are read from it; in the reverse order the constructor would throw a
        /// NullReferenceException.
        /// </summary>
        public TestRunExplorerViewModel(PrinterService printerService, StatusService statusService, TestRunService testRunService)
        {
            // Services
            PrinterService = printerService;
            StatusService = statusService;
            TestRunService = testRunService;

            // Commands
            QueryDBCommand = new DelegateCommand(QueryDb);
            ClearResultsCommand = new DelegateCommand(ClearResults);
            PrintResultsCommand = new DelegateCommand<object>(PrintResults);
            ExportResultsCommand = new DelegateCommand<object>(ExportResults);
            OpenTestRunCommand = new DelegateCommand<object>(OpenTestRun);

            // General initialization
            Barcode = string.Empty;
            InitializeDateTimes();

            // Statistics
            ResultTypes = new List<ObjectWrapperModel>
            {
                new ObjectWrapperModel(Resource.Fail, TestRunResultType.Fail),
                new ObjectWrapperModel(Resource.Pass, TestRunResultType.Pass),
            };

            // Nests
            AvailableNests = new List<ObjectWrapperModel>();

            // For i = 0 the entry shows "1" with Context 0, which matches the zero-based Nest
            // stored on runs; the run window adds one when it displays a nest.
            for (var i = 0; i < _maxNestsToFilter; i++)
            {
                AvailableNests.Add(new ObjectWrapperModel((i + 1).ToString(), i));
            }

            // Statistics and pie chart
            PassFailStatistics = new PassFailStatistics();

            // Chart binding
            _passed = new ObservableValue(PassFailStatistics.Passed);
            _failed = new ObservableValue(PassFailStatistics.Failed);

            // Two slices, green for passed units and red for failed ones; each fill uses alpha 120
            // and each stroke full alpha 255.
            Series = new ObservableCollection<ISeries>()
            {
                new PieSeries<ObservableValue>
                {
                    Name = Resource.UnitsOK,
                    Values = new ObservableValue[] { _passed },
                    Fill = new SolidColorPaint(new SKColor(17, 163, 0, 120)),
                    Stroke = new SolidColorPaint(new SKColor(17, 163, 0, 255))
                    {
                        StrokeThickness = 3,
                    },
                },
                new PieSeries<ObservableValue>
                {
                    Name = Resource.UnitsNG,
                    Values = new ObservableValue[] { _failed },
                    Fill = new SolidColorPaint(new SKColor(232, 17, 35, 120)),
                    Stroke = new SolidColorPaint(new SKColor(232, 17, 35, 255)) { StrokeThickness = 3 },
                },
            };
        }

        #endregion Constructors

        #region Commands

        /// <summary>
        /// A null argument or an empty selection does nothing. Each run is reloaded in full by id
        /// and opened in turn, awaiting each load before the next, so a failing run is logged and
        /// the rest still open.
        /// </summary>
        private async void OpenTestRun(object obj)
        {
            var enm = obj as IEnumerable;

            if (enm == null || !enm.Cast<ServerTestRun>().Any())
            {
                return;
            }

            foreach (var testRun in enm.Cast<ServerTestRun>())
            {
                try
                {
                    var fullTestRun = await TestRunExtractionUtilities.LoadTestRunAsync(testRun.Id);

                    TestRunService.OpenTestRun(fullTestRun);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "An error occurred while exporting test run with id '{TestRunId}'", testRun.Id);
                }
            }
        }

        /// <summary>
        /// Sets the grid source to null, zeroes both the statistics and the chart, and reports not
        /// busy with the cleared message.
        /// </summary>
        private void ClearResults()
        {
            TestRuns = null;
            ClearStatistics();

            StatusService.ReportNotBusy(Resource.ResultsCleared);
        }

        /// <summary>
        /// Ids go into a set, so an item selected twice is loaded once. The save dialog opens only
        /// after the load finishes, and the path it returns goes straight to the generator, with a
        /// default name stamped with the current local time.
        /// </summary>
        private async void ExportResults(object obj)
        {
            if (obj is not IEnumerable enm || !enm.Cast<ServerTestRun>().Any())
            {
                return;
            }

            var ids = enm.Cast<ServerTestRun>().Select(tr => tr.Id).ToHashSet();

            try
            {
                var loadedTestRuns = await TestRunExtractionUtilities.LoadTestRunAsync(ids, true, true, true);

                new TestRunCSVReportGenerator(loadedTestRuns,
                    DialogServiceWrapper.RaiseSaveFileDialog(Resource.GenerateCSV,
                        ".csv", $"Report-{DateTime.Now:dd-MMM-yyyy-hh-mm-ss}", true)).Generate();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while exporting test runs.");
            }
        }

        /// <summary>
        /// A failed load is logged and stops the command before anything prints. After that each
        /// run prints separately, so an exception from one run is logged and the remaining runs
        /// still print.
        /// </summary>
        private async void PrintResults(object obj)
        {
            if (obj is not IEnumerable enm || !enm.Cast<ServerTestRun>().Any())
            {
                return;
            }

            var ids = enm.Cast<ServerTestRun>().Select(tr => tr.Id).ToHashSet();

            List<ServerTestRun> loadedTestRuns;
            try
            {
                loadedTestRuns = await TestRunExtractionUtilities.LoadTestRunAsync(ids, true, true, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while loading test runs for printing.");
                return;
            }

            foreach (var testRun in loadedTestRuns)
            {
                try
                {
                    PrintResult(testRun);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "An error occurred while printing test run for script '{ScriptName}'.", testRun.ScriptName);
                }
            }
        }

        #endregion Commands

        #region Methods

        /// <summary>
        /// For example, at 14:37:52.300 DateFrom becomes midnight of the same day one month
        /// earlier, and DateTo becomes 14:37:00.300 today; only whole seconds are removed, so the
        /// milliseconds stay.
        /// </summary>
        private void InitializeDateTimes()
        {
            var dtNow = DateTime.Now;

            DateFrom = dtNow.Date.AddMonths(-1);
            DateTo = dtNow.AddSeconds(-dtNow.Second);
        }

        /// <summary>
        /// Command entry point; QueryDbTask catches its own exceptions, so awaiting it here in
        /// async void lets no exception escape the handler.
        /// </summary>
        private async void QueryDb()
        {
            await QueryDbTask();
        }

        /// <summary>
        /// A null script, tester, nest or result-type selection leaves that criterion unset in the
        /// filter. The status goes busy before the load, and goes back to not busy with the fetched
        /// count afterwards, or with the error message when the load fails.
        /// </summary>
        private async Task QueryDbTask()
        {
            try
            {
                StatusService.ReportBusy(Resource.Loading);

                // Get values from the UI.
                var filter = new TestRunFilter()
                {
                    DateFrom = DateFrom,
                    DateTo = DateTo,
                    Barcode = Barcode,
                    ScriptId = SelectedScript?.Id,
                    TesterId = SelectedTester?.Id,
                    Nest = SelectedNest?.Context as int?,
                    ResultType = SelectedResultType?.Context as TestRunResultType?,
                };

                // Seek test runs.
                var testRunList = await TestRunExtractionUtilities.LoadFilteredTestRunsAsync(filter, true);

                // Set bindings
                TestRuns = new ListCollectionView(testRunList);

                // The grid and the statistics are both updated before the not-busy report, so the
                // status changes only after the data is shown.
                UpdateStatistics(testRunList);

                // Report complete
                var sb = new StringBuilder();
                // The message is Fetched, a space, the count, a space and TestrunsFromDatabase;
                // for 42 runs the count part reads " 42 ".
                sb.Append(Resource.Fetched);
                sb.Append(' ');
                sb.Append(testRunList.Count);
                sb.Append(' ');
                sb.Append(Resource.TestrunsFromDatabase);

                StatusService.ReportNotBusy(sb.ToString());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while querying the database.");
                StatusService.ReportNotBusy(Resource.ErrorDuringDbOperation);
            }
        }

        /// <summary>
        /// Every run that is not Passed counts as a failure. With 10 runs of which 7 passed, both
        /// the statistics and the chart get 7 and 3; an empty list gives 0 and 0.
        /// </summary>
        private void UpdateStatistics(List<ServerTestRun> testRunList)
        {
            var passCount = testRunList.Count(tr => tr.Passed);
            var failCount = testRunList.Count - passCount;

            // The same two counts feed PassFailStatistics and the chart values, so the two stay in
            // agreement.
            PassFailStatistics.LoadStatistics(new PassFailData(passCount, failCount));

            // Chart
            _passed.Value = passCount;

            _failed.Value = failCount;
        }

        /// <summary>
        /// Keeps the chart slices in step with the reset statistics, so after a clear both show
        /// zero.
        /// </summary>
        private void ClearStatistics()
        {
            PassFailStatistics.Reset();

            _passed.Value = 0;
            _failed.Value = 0;
        }

        /// <summary>
        /// Throws instead of returning quietly, so PrintResults can log each run on its own. A
        /// report whose IsEmpty is set counts as a failure, and nothing is sent to the printer.
        /// </summary>
        private void PrintResult(ServerTestRun testRun)
        {
            if (testRun == null)
            {
                throw new ArgumentNullException(nameof(testRun));
            }

            var reportResult = testRun.GenerateTestRunReport(normalMode: TestRunPrintMode.Full, tester: testRun.Tester);

            if (reportResult.IsEmpty)
            {
                throw new InvalidOperationException($"Could not generate a valid report for the test run with id '{testRun.Id}'.");
            }

            PrinterService.Print(reportResult.Text);
        }

        #endregion Methods
    }
}
