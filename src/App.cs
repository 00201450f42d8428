/*
 * Boots the Prism application on the Unity container. The constructor runs settings startup and
 * database migrations before Prism builds anything. Prism then calls RegisterTypes to fill the
 * container, CreateShell to resolve the main window, and InitializeModules. InitializeModules
 * shows a splash image while modules load and attaches the general and printer settings pages to
 * the settings flyout region.
 */
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using System;
using System.Runtime.Versioning;
using System.Windows;
using IDEA.CommonModels.Interfaces;
using IDEA.Settings.Startup;
using IDEA.TestExecutive.App.Services;
using IDEA.TestExecutive.App.Views;
using IDEA.TestExecutive.App.Views.Flyouts;
using IDEA.TestRuns.Services;
using IDEA.UI.Wpf.Services;


namespace TestExecutive.Explorer
{
    [SupportedOSPlatform("Windows-7.0")]
    public partial class App : PrismApplication
    {
        #region Constructor
        public App()
        {
            // Set the settings app startup
            BasicAppStartup.Initialize();

            // Migrations run in the constructor, before Prism starts, so the database schema is up
            // to date before any service registered below is resolved.
            TestRunDatabaseService.ApplyPendingMigrations();
        }
        #endregion


        #region Protected Methods
        protected override Window CreateShell() => Container.Resolve<Views.MainWindow>();

        protected override void InitializeModules()
        {
            SplashScreen splashScreen = new SplashScreen("Resources/Splashscreen.png");
            // Passing false keeps the splash open until the explicit Close at the end of this
            // method, instead of letting it close automatically.
            splashScreen.Show(false);

            // These are in the App project and not UI project as all projects aren't the same (such as PrinterSettings)

            base.InitializeModules();
            IRegionManager manager = Container.Resolve<IRegionManager>();

            manager.RegisterViewWithRegion("SettingsFlyoutRegion", "GeneralSettings");

            manager.RegisterViewWithRegion("SettingsFlyoutRegion", "PrinterSettings");

            // Fades the splash out over 250 ms once modules are initialized and the flyout views
            // are registered.
            splashScreen.Close(TimeSpan.FromMilliseconds(250));
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // These are in the App project and not UI project as all projects aren't the same (such as PrinterSettings)
            containerRegistry.Register<Settings>();
            containerRegistry.Register<GeneralSettings>();
            containerRegistry.Register<PrinterSettings>();
            containerRegistry.RegisterSingleton<IPrinterService, PrinterService>();

            containerRegistry.Register<Views.TestRunExplorer>();
            containerRegistry.RegisterSingleton<PrinterService>();
            containerRegistry.RegisterSingleton<Services.TestRunService>();
            containerRegistry.RegisterSingleton<Services.TestRunDatabaseBackupService>();
            containerRegistry.RegisterSingleton<Services.StatusService>();
            containerRegistry.RegisterSingleton<SettingsService>();
        }


        #endregion
    }
}
