using System.Windows.Controls;
using MahApps.Metro.Controls;
using System.Windows;

namespace TestExecutive.Explorer.Views
{
    /// <summary>
    /// Window displaying the TestRun but multiple
    /// </summary>
    public partial class TestRunWindow : MetroWindow
    {

        /// <summary>
        /// Columns are collapsed, not removed, so they stay in the grid and can be shown again.
        /// </summary>
        public TestRunWindow()
        {
            InitializeComponent();
            // Hide colums that are not exposed to users (although available)
            AttemptsColumn.Visibility = Visibility.Collapsed;
            TimeoutColumn.Visibility = Visibility.Collapsed;
        }
    }
}
