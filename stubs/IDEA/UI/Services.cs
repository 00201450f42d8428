// Stand-in for the maker's IDEA.UI.Wpf services: database operation kinds, progress values, the
// strings of its dialogs, and the printer. The printer is a device: this one writes each printout
// as a text file into the folder that the printer settings name.
using System;
using System.IO;
using IDEA.CommonModels.Interfaces;
using IDEA.Settings.Manager;

namespace IDEA.UI.Wpf.Services
{
    public enum DBOperationType
    {
        Restore,
        Export,
        ImportData
    }

    public class ProgressReporter
    {
        public ProgressReporter(bool isIndeterminate, int minimum, int maximum, bool isVisible, string header)
        {
            IsIndeterminate = isIndeterminate;
            Minimum = minimum;
            Maximum = maximum;
            IsVisible = isVisible;
            Header = header;
        }

        public bool IsIndeterminate { get; }
        public int Minimum { get; }
        public int Maximum { get; }
        public bool IsVisible { get; }
        public string Header { get; }
    }

    public class PrinterService : IPrinterService
    {
        public void Print(string text)
        {
            var folder = SettingsManager.Instance.PrinterSettings.Folder;
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, $"Printout-{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.txt"), text);
        }
    }
}

namespace IDEA.UI.Wpf.Properties
{
    public static class Resource
    {
        public static string HeaderDBRestore => "Database restore";
        public static string HeaderDBBackup => "Database backup";
        public static string OpenFileTitle => "Open file";
        public static string SaveFileTitle => "Save file";
    }
}
