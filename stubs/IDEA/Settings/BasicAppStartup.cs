// Stand-in for the maker's IDEA.Settings start-up: loads the settings and opens the log file.
using System.IO;
using IDEA.Settings.Manager;
using Serilog;

namespace IDEA.Settings.Startup
{
    public static class BasicAppStartup
    {
        public static void Initialize()
        {
            SettingsManager.Load();
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.File(Path.Combine(SettingsManager.Folder, "Logs", "log-.txt"), rollingInterval: RollingInterval.Day)
                .CreateLogger();
        }
    }
}
