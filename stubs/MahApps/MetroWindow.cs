// Stand-in for MahApps.Metro's MetroWindow (MahApps.Metro is not served by the package registry): a
// window whose colours follow the application's theme brushes.
using System.Windows;
using System.Windows.Markup;
using ControlzEx.Theming;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public MetroWindow()
        {
            // Until a theme is applied the default one stands, as MahApps' own resources would.
            if (!Application.Current.Resources.Contains(ThemeManager.BackgroundKey))
            {
                ThemeManager.Current.ChangeTheme(Application.Current, "Light.Blue", false);
            }
            SetResourceReference(BackgroundProperty, ThemeManager.BackgroundKey);
            SetResourceReference(ForegroundProperty, ThemeManager.ForegroundKey);
            SetResourceReference(BorderBrushProperty, ThemeManager.AccentKey);
            BorderThickness = new Thickness(1);
        }
    }
}
