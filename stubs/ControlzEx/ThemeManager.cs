// Stand-in for ControlzEx's ThemeManager (ControlzEx is not served by the package registry): a
// theme "Light.X" or "Dark.X", X a colour name, becomes the application's theme brushes.
using System;
using System.Windows;
using System.Windows.Media;

namespace ControlzEx.Theming
{
    public class ThemeManager
    {
        public const string BackgroundKey = "MahApps.Brushes.ThemeBackground";
        public const string ForegroundKey = "MahApps.Brushes.ThemeForeground";
        public const string AccentKey = "MahApps.Brushes.Accent";

        public static ThemeManager Current { get; } = new ThemeManager();

        /// <summary>
        /// Throws for a name that is not "Light.X" or "Dark.X" with X a known colour.
        /// </summary>
        public void ChangeTheme(Application app, string themeName, bool highContrast)
        {
            string[] parts = (themeName ?? string.Empty).Split('.');
            if (parts.Length != 2 || (parts[0] != "Light" && parts[0] != "Dark"))
            {
                throw new ArgumentException($"Unknown theme '{themeName}'.", nameof(themeName));
            }
            var accent = (Color)ColorConverter.ConvertFromString(parts[1]);
            bool dark = parts[0] == "Dark";
            app.Resources[BackgroundKey] = new SolidColorBrush(dark ? Color.FromRgb(37, 37, 37) : Colors.White);
            app.Resources[ForegroundKey] = new SolidColorBrush(dark ? Colors.White : Colors.Black);
            app.Resources[AccentKey] = new SolidColorBrush(accent);
        }
    }
}
