// Stand-in for the maker's IDEA.TestExecutive.App views (not served by the package registry): the
// settings view, whose region "SettingsFlyoutRegion" holds the settings flyouts.
using System.Windows.Controls;
using Prism.Regions;

namespace IDEA.TestExecutive.App.Views
{
    public class Settings : UserControl
    {
        public Settings()
        {
            var region = new ItemsControl();
            RegionManager.SetRegionName(region, "SettingsFlyoutRegion");
            Content = region;
        }
    }
}
