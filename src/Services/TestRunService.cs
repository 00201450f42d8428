/*
 * Loads overall test-run statistics from the database into bindable totals and LiveCharts pie
 * series, and keeps track of the test-run windows that are open, keyed by run id.
 * RefreshGlobalData opens one database context, loads testers and scripts, asks
 * TestRunStatisticsHelper for totals and per-script data, then passes them to LoadScriptStatistics
 * and LoadTimeStatistics. OpenTestRun either brings back a window already in the dictionary or
 * creates and registers a new one. OnTestRunClosing removes that entry, so the same run can be
 * opened again later. Because the dictionary and the windows are WPF objects, these methods are
 * meant to run on the UI thread.
 */
using IDEA.TestRuns.DB;
using IDEA.TestRuns.Services;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.Themes;
using Microsoft.EntityFrameworkCore;
using Prism.Commands;
using Prism.Mvvm;
using Serilog;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using TestExecutive.Explorer.Helpers;
using TestExecutive.Explorer.Models;
using TestExecutive.Explorer.Properties;
using TestExecutive.Explorer.ViewModels;
using TestExecutive.Explorer.Views;

namespace TestExecutive.Explorer.Services
{
    public partial class TestRunService : BindableBase
    {
        /// <summary>
        /// Passed to TestRunStatisticsHelper as the number of months of history to load.
        /// </summary>
        private const int _maxMonthsToShow = 6;
        /// <summary>
        /// The first ten scripts each get their own pie slice and all remaining scripts are merged
        /// into one "Others" slice, so there are at most eleven slices.
        /// </summary>
        private const int _maxTopScriptsToShow = 10;
        /// <summary>
        /// Maps a test run id to its open window; an entry is added in OpenTestRun after Show and
        /// removed in OnTestRunClosing.
        /// </summary>
        private readonly Dictionary<int, TestRunWindow> _testRunsDictionary;
        private int _totalPassed;
        private int _totalFailed;
        private int _totalTests;
        private double _totalYield;
        private ObservableCollection<ISeries> _timeseries;
        private ObservableCollection<ISeries> _scriptSeries;
        private List<ServerScript> _scripts;
        private List<Tester> _testers;
        private readonly StatusService _statusService;

        public ObservableCollection<Axis> TimeSeriesAxes { get; set; } = new ObservableCollection<Axis>();
        public ObservableCollection<TestRunScriptPassFailData> ScriptsStatistics { get; set; } = new ObservableCollection<TestRunScriptPassFailData>();
        public int TotalPassed
        {
            get { return _totalPassed; }
            set { SetProperty(ref _totalPassed, value); }
        }

        public int TotalFailed
        {
            get { return _totalFailed; }
            set { SetProperty(ref _totalFailed, value); }
        }

        public int TotalTests
        {
            get { return _totalTests; }
            set { SetProperty(ref _totalTests, value); }
        }

        public double TotalYield
        {
            get { return _totalYield; }
            set { SetProperty(ref _totalYield, value); }
        }

        public ObservableCollection<ISeries> TimeSeries
        {
            get { return _timeseries; }
            set { SetProperty(ref _timeseries, value); }
        }

        public ObservableCollection<ISeries> ScriptSeries
        {
            get { return _scriptSeries; }
            set { SetProperty(ref _scriptSeries, value); }
        }

        public List<ServerScript> Scripts
        {
            get { return _scripts; }
            set { SetProperty(ref _scripts, value); }
        }

        public List<Tester> Testers
        {
            get { return _testers; }
            set { SetProperty(ref _testers, value); }
        }

        public DelegateCommand RefreshGlobalDataCommand { get; }

        private readonly SKColor _failColor = new SKColor(232, 17, 35);
        private readonly SKColor _passColor = new SKColor(17, 163, 0);

        /// <summary>
        /// RefreshGlobalData is async void, so the constructor returns before loading finishes and
        /// the bound properties stay null or zero until it completes.
        /// </summary>
        public TestRunService(StatusService statusService)
        {
            _statusService = statusService;
            _testRunsDictionary = new Dictionary<int, TestRunWindow>();

            RefreshGlobalDataCommand = new DelegateCommand(RefreshGlobalData);
            RefreshGlobalData();
        }

        /// <summary>
        /// Refreshes global statistics and loads series.
        /// </summary>
        public async void RefreshGlobalData()
        {
            // Busy is reported before the try and not-busy after the catch, so the status is reset
            // whether loading succeeds or fails; async void means any exception not caught here
            // would not reach the caller.
            _statusService.ReportBusy(Resource.RefreshGlobalData);
            try
            {
                // The context is disposed only after every await inside the using block has
                // finished; AsNoTracking loads read-only entities that the context does not track
                // for changes.
                using (TestRunDatabaseService context = new TestRunDatabaseService())
                {
                    TestRunStatisticsHelper generator = new TestRunStatisticsHelper(context, _maxMonthsToShow);
                    
                    Testers = await context.Testers.AsNoTracking().ToListAsync();
                    Scripts = await context.Scripts.AsNoTracking().ToListAsync();

                    TestRunStatistics statistics = await generator.LoadStatisticsAsync();

                    TotalPassed = statistics.Passed;
                    TotalFailed = statistics.Failed;
                    TotalTests = statistics.Total;
                    TotalYield = statistics.Yield;

                    // The helper's ordering decides which scripts count as the top ones, because
                    // LoadScriptStatistics takes the first entries.
                    LoadScriptStatistics(statistics.OrderedScriptsStatistics, statistics.Total);
                    LoadTimeStatistics(statistics.TimeStatistics);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while retrieving global statistics");
            }

            _statusService.ReportNotBusy(Resource.GlobalDataWasRefreshed);
        }

        /// <summary>
        /// Each slice's value is its share of all runs as a percentage, e.g. total 200 and a script
        /// with 50 runs gives 50 * 100 / 200 = 25. The division is floating point, so a zero total
        /// gives NaN or infinity rather than an exception.
        /// </summary>
        private void LoadScriptStatistics(IEnumerable<TestRunScriptPassFailData> scriptStatisticsSet, int total)
        {
            ScriptsStatistics.Clear();
            ScriptsStatistics.AddRange(scriptStatisticsSet);

            if (ScriptSeries is null)
            {
                ScriptSeries = new ObservableCollection<ISeries>();
            }
            ScriptSeries.Clear();

            // One color is used per slice in order; if there are more slices than palette entries,
            // an InvalidOperationException is thrown and is logged by RefreshGlobalData's catch.
            var colorList = new List<LvcColor>();
            colorList.AddRange(ColorPalletes.MaterialDesign500);
            colorList.AddRange(ColorPalletes.MaterialDesign800);

            // The input sequence is enumerated three times (AddRange, Take, Skip), so it should be
            // a materialized collection.
            List<TestRunScriptPassFailData> topScripts = scriptStatisticsSet.Take(_maxTopScriptsToShow).ToList();
            List<TestRunScriptPassFailData> bottomScripts = scriptStatisticsSet.Skip(_maxTopScriptsToShow).ToList();
            int index = 0;
            foreach (var script in topScripts)
            {
                if (index >= colorList.Count)
                {
                    throw new InvalidOperationException("Could not find a valid color for index {index}.");
                }
                ScriptSeries.Add(CreateScriptPieSeries(script.ScriptName, (script.Total * 100d / total), colorList[index]));
                index++;
            }

            // The "Others" slice takes the color right after the last top script and sums the
            // totals of every script past the tenth.
            if (bottomScripts.Count > 0)
            {
                if (index >= colorList.Count)
                {
                    throw new InvalidOperationException("Could not find a valid color for index {index}.");
                }
                ScriptSeries.Add(CreateScriptPieSeries(Resource.Others, (bottomScripts.Sum(s => s.Total) * 100d / total), colorList[index]));
            }
        }

        /// <summary>
        /// The value is rounded to two decimals before display, e.g. 33.3333 shows as "name: 33.33
        /// %"; the fill uses the color at alpha 50 and the outline uses it fully opaque.
        /// </summary>
        private static PieSeries<double> CreateScriptPieSeries(string name, double value, LvcColor color)
        {
            return new PieSeries<double>
            {
                Name = name,
                DataLabelsFormatter = point => $"{name}: {point.Coordinate.PrimaryValue} %",
                ToolTipLabelFormatter = point => $"{name}: {point.Coordinate.PrimaryValue} %",
                Values = new double[] { Math.Round(value, 2) },
                Fill = new SolidColorPaint(color.AsSKColor(50)),
                Stroke = new SolidColorPaint(color.AsSKColor(255)) { StrokeThickness = 3 }
            };
        }

        public void OpenTestRun(ServerTestRun testRun)
        {
            try
            {
                // Throwing here sends the null case to the catch below, so the caller only gets a
                // log entry.
                if (testRun is null)
                {
                    throw new InvalidOperationException("Test run to open is null.");
                }
                // A run that is already open is reused: the window is activated and restored if
                // minimized instead of a second window being created.
                if (_testRunsDictionary.TryGetValue(testRun.Id, out TestRunWindow window))
                {
                    window.Activate();
                    window.BringIntoView();
                    if (window.WindowState == WindowState.Minimized)
                    {
                        SystemCommands.RestoreWindow(window);
                    }
                    return;
                }

                // Owning the window to the main window keeps it above the main window and closes
                // it along with it.
                var view = new TestRunWindow()
                {
                    Owner = Application.Current.MainWindow
                };
                // The handler is attached before Show so closing is always tracked.
                view.Closing += OnTestRunClosing;
                view.Show();

                // OnTestRunClosing removes entries by viewModel.TestRunId rather than by this key,
                // so the view model must report the same id as testRun.Id.
                if (view.DataContext is ITestRunWindowViewModel viewModel)
                {
                    viewModel.CreateTestRunData(testRun);
                }
                // Add would throw on a duplicate key, but the TryGetValue branch above has already
                // returned for ids that are open.
                _testRunsDictionary.Add(testRun.Id, view);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred opening test run");
            }
        }

        private void OnTestRunClosing(object sender, EventArgs e)
        {
            // Windows without the expected view model are ignored, and their dictionary entry is
            // left in place.
            if (sender is not TestRunWindow window
                || window.DataContext is not ITestRunWindowViewModel viewModel)
            {
                return;
            }
            try
            {
                _testRunsDictionary.Remove(viewModel.TestRunId);
                // Detaching the handler stops the service's delegate from keeping the closed
                // window referenced.
                window.Closing -= OnTestRunClosing;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred closing test run window");
            }
        }
    }
}
