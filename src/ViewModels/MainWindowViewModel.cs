/*
 * Backs the main window by holding its title and exposing the status, settings, test run, backup
 * and dialog services for binding. The constructor stores the injected services and subscribes to
 * backup completion. It then posts the welcome message as not busy and turns off tester mode in
 * the settings service. When a backup operation completes as a data import, the test run data is
 * refreshed.
 */
using System;
using System.Runtime.Versioning;
using Prism.Mvvm;
using Prism.Regions;
using TestExecutive.Explorer.Services;
using IDEA.TestExecutive.App.Services;
using IDEA.UI.Wpf.Services;

namespace TestExecutive.Explorer.ViewModels
{
    [SupportedOSPlatform("Windows-7.0")]
    public class MainWindowViewModel : BindableBase
    {
        private String _title = "TestExecutive Explorer";

        #region Properties

        public String Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public StatusService StatusService { get; }

        public SettingsService SettingsService { get; }

        public TestRunService TestRunService { get; }
        public TestRunDatabaseBackupService BackupService { get; }
        public DialogServiceWrapper DialogServiceWrapper { get; }

        #endregion Properties


        #region Constructors

        public MainWindowViewModel(StatusService myStatusService, SettingsService settingsService,
            TestRunService testRunService, TestRunDatabaseBackupService testRunBackupService,
            DialogServiceWrapper dialogServiceWrapper)
        {
            StatusService = myStatusService;
            SettingsService = settingsService;
            TestRunService = testRunService;
            BackupService = testRunBackupService;
            DialogServiceWrapper = dialogServiceWrapper;

            // Subscribes to event when a DB status changes and refresh table if so (mainly Import event)
            BackupService.OnOperationCompleted += OnDbUpdated;

            StatusService.ReportNotBusy(Properties.Resource.WelcomeMessage);
            // Disables special settings not needed for Viewer
            SettingsService.IsTester = false;
        }
        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// Called for every completed backup operation; the refresh is limited to ImportData, so
        /// other operation types leave the loaded data as it is.
        /// </summary>
        private void OnDbUpdated(DBOperationType option)
        {
            if (option == DBOperationType.ImportData)
            {
                TestRunService.RefreshGlobalData();
            }
        }
        #endregion Event Handlers
    }
}
