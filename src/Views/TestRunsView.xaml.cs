/*
 * Code-behind for the test runs view; it only loads the content defined in XAML and holds no
 * logic.
 */
using System.Windows.Controls;

namespace TestExecutive.Explorer.Views
{
    /// <summary>
    /// Interaction logic for TestRunsView.xaml
    /// </summary>
    public partial class TestRunsView : UserControl
    {

        #region Constructors

        public TestRunsView()
        {
            InitializeComponent();
        }
        #endregion Constructors
    }
}
