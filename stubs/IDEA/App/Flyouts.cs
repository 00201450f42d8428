// Stand-in for the maker's IDEA.TestExecutive.App settings flyouts (not served by the package
// registry): the theme, and the folder where the printer writes its printouts.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ControlzEx.Theming;
using IDEA.Settings.Manager;

namespace IDEA.TestExecutive.App.Views.Flyouts
{
    public class GeneralSettings : UserControl
    {
        public GeneralSettings()
        {
            var themes = new ComboBox
            {
                ItemsSource = from shade in new[] { "Light", "Dark" }
                              from colour in new[] { "Blue", "Red", "Green", "Purple", "Orange" }
                              select shade + "." + colour,
                SelectedItem = SettingsManager.Instance.ThemeSettings.MahApps,
            };
            themes.SelectionChanged += (s, e) =>
            {
                SettingsManager.Instance.ThemeSettings.MahApps = (string)themes.SelectedItem;
                ThemeManager.Current.ChangeTheme(Application.Current, (string)themes.SelectedItem, false);
                SettingsManager.Instance.Save();
            };
            Content = new StackPanel { Children = { new TextBlock { Text = "Theme" }, themes } };
        }
    }

    public class PrinterSettings : UserControl
    {
        public PrinterSettings()
        {
            var folder = new TextBox { Text = SettingsManager.Instance.PrinterSettings.Folder };
            folder.TextChanged += (s, e) =>
            {
                SettingsManager.Instance.PrinterSettings.Folder = folder.Text;
                SettingsManager.Instance.Save();
            };
            Content = new StackPanel { Children = { new TextBlock { Text = "Printout folder" }, folder } };
        }
    }
}
