// Stand-in for Prism's region manager (Prism.Wpf is not served by the package registry): views,
// resolved from the container by their registered name, go into the control named as the region.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Prism.Unity;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, string targetName);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private readonly Dictionary<string, DependencyObject> _hosts = new Dictionary<string, DependencyObject>();
        private readonly List<KeyValuePair<string, object>> _views = new List<KeyValuePair<string, object>>();

        public static string GetRegionName(DependencyObject d) => (string)d.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject d, string value) => d.SetValue(RegionNameProperty, value);

        public IRegionManager RegisterViewWithRegion(string regionName, string targetName)
        {
            // The view is resolved here, at registration, and shown at once if its host is already
            // known. Prism instead creates a registered view once its region exists.
            object view = ((PrismApplication)Application.Current).Container.Resolve(typeof(object), targetName);
            _views.Add(new KeyValuePair<string, object>(regionName, view));
            if (_hosts.TryGetValue(regionName, out DependencyObject host))
            {
                Show(host, view);
            }
            return this;
        }

        /// <summary>
        /// Remembers the host and shows the views already registered with its region.
        /// </summary>
        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var manager = (RegionManager)((PrismApplication)Application.Current).Container.Resolve<IRegionManager>();
            manager._hosts[(string)e.NewValue] = d;
            foreach (var view in manager._views)
            {
                if (view.Key == (string)e.NewValue)
                {
                    Show(d, view.Value);
                }
            }
        }

        private static void Show(DependencyObject host, object view)
        {
            if (host is ContentControl content)
            {
                content.Content = view;
            }
            else
            {
                ((ItemsControl)host).Items.Add(view);
            }
        }
    }
}
