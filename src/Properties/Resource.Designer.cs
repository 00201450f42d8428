//------------------------------------------------------------------------------
// Strongly typed access to Resource.resx: one property per string.
//------------------------------------------------------------------------------
using System.Globalization;
using System.Resources;

namespace TestExecutive.Explorer.Properties
{
    public class Resource
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ??= new ResourceManager("TestExecutive.Explorer.Properties.Resource", typeof(Resource).Assembly);

        public static CultureInfo Culture { get; set; }

        public static string Loading => ResourceManager.GetString("Loading", Culture);
        public static string Fetched => ResourceManager.GetString("Fetched", Culture);
        public static string TestrunsFromDatabase => ResourceManager.GetString("TestrunsFromDatabase", Culture);
        public static string Pass => ResourceManager.GetString("Pass", Culture);
        public static string Fail => ResourceManager.GetString("Fail", Culture);
        public static string Nest => ResourceManager.GetString("Nest", Culture);
        public static string SerialCode => ResourceManager.GetString("SerialCode", Culture);
        public static string UnitsOK => ResourceManager.GetString("UnitsOK", Culture);
        public static string UnitsNG => ResourceManager.GetString("UnitsNG", Culture);
        public static string ResultsCleared => ResourceManager.GetString("ResultsCleared", Culture);
        public static string GenerateCSV => ResourceManager.GetString("GenerateCSV", Culture);
        public static string RefreshGlobalData => ResourceManager.GetString("RefreshGlobalData", Culture);
        public static string GlobalDataWasRefreshed => ResourceManager.GetString("GlobalDataWasRefreshed", Culture);
        public static string Others => ResourceManager.GetString("Others", Culture);
        public static string WelcomeMessage => ResourceManager.GetString("WelcomeMessage", Culture);
        public static string RestoringDb => ResourceManager.GetString("RestoringDb", Culture);
        public static string ExportingDb => ResourceManager.GetString("ExportingDb", Culture);
        public static string ErrorDuringDbOperation => ResourceManager.GetString("ErrorDuringDbOperation", Culture);
        public static string DbRestoreComplete => ResourceManager.GetString("DbRestoreComplete", Culture);
        public static string DbBackupComplete => ResourceManager.GetString("DbBackupComplete", Culture);
    }
}
