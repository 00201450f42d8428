using System.Windows.Controls;

namespace TestExecutive.Explorer.Views
{
    /// <summary>
    /// Interaction logic for TestRunExplorer.xaml
    /// </summary>
    public partial class TestRunExplorer : UserControl
    {
        /// <summary>
        /// Hosted in MainRegion of the main window.
        /// </summary>
        public TestRunExplorer()
        {
            InitializeComponent();
        }
    }
}
