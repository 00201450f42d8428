// Stand-in for Prism.Unity's PrismApplication (Prism.Unity is not served by the package registry):
// on start-up it fills the container, creates the shell, initializes the modules and shows the shell.
using System.Windows;
using System.Windows.Markup;
using Prism.Ioc;
using Prism.Regions;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        public UnityContainerRegistry Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Container = new UnityContainerRegistry();
            Container.RegisterSingleton<IRegionManager, RegionManager>();
            RegisterTypes(Container);
            Window shell = CreateShell();
            InitializeModules();
            MainWindow = shell;
            shell.Show();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        protected virtual void InitializeModules()
        {
        }
    }
}
