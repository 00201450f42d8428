// Stand-in for the maker's IDEA.Settings library: the program's settings, kept as a JSON file in
// the user's application data folder.
using System;
using System.IO;
using System.Text.Json;

namespace IDEA.Settings.Manager
{
    public class ThemeSettings
    {
        /// <summary>
        /// Theme name as "Light.Accent" or "Dark.Accent".
        /// </summary>
        public string MahApps { get; set; } = "Light.Blue";
    }

    public class PrinterSettings
    {
        /// <summary>
        /// Folder that receives the printouts.
        /// </summary>
        public string Folder { get; set; } = Path.Combine(SettingsManager.Folder, "Printouts");
    }

    public class SettingsManager
    {
        public static readonly string Folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TestExecutive Explorer");

        private static readonly string _file = Path.Combine(Folder, "settings.json");

        public static SettingsManager Instance { get; private set; } = new SettingsManager();

        public ThemeSettings ThemeSettings { get; set; } = new ThemeSettings();

        public PrinterSettings PrinterSettings { get; set; } = new PrinterSettings();

        /// <summary>
        /// Reads the saved settings; without a settings file the defaults stay.
        /// </summary>
        public static void Load()
        {
            if (File.Exists(_file))
            {
                Instance = JsonSerializer.Deserialize<SettingsManager>(File.ReadAllText(_file));
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(_file, JsonSerializer.Serialize(this));
        }
    }
}
