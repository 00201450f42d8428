using ControlzEx.Theming;
using MahApps.Metro.Controls;
using Prism.Regions;
using System;
using System.Windows;
using IDEA.Settings.Manager;
using Serilog;

namespace TestExecutive.Explorer.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// This is the shell main. No MainRegion is visible until initialized by Views region manager
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        public MainWindow(IRegionManager regionManager)
        {
            InitializeComponent();
            // TestRunExplorer is the only view placed in MainRegion, so the shell shows it as soon
            // as it opens.
            regionManager.RegisterViewWithRegion(regionName: "MainRegion", "TestRunExplorer");
            LoadTheme();
        }

        private static void LoadTheme()
        {
            // A stored theme that cannot be applied is logged; the window still opens with the
            // default theme.
            try
            {
                ThemeManager.Current.ChangeTheme(Application.Current, SettingsManager.Instance.ThemeSettings.MahApps, false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Cannot set theme at startup");
            }
        }
    }
}
