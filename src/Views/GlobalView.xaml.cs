using System.Windows;
using System.Windows.Controls;

namespace TestExecutive.Explorer.Views
{
    /// <summary>
    /// Interaction logic for GlobalView.xaml
    /// </summary>
    public partial class GlobalView : UserControl
    {
        /// <summary>
        /// Smallest height in pixels that graph 1 needs to stay visible.
        /// </summary>
        const double _minRowHeight = 150.0;


        #region Constructors

        public GlobalView()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Event Handler

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Before the grid is loaded the row heights are not final, so no row is collapsed yet.
            if (sender is not Grid grid || !grid.IsLoaded)
            {
                return;
            }
            // When resizing, make sure there is at least 150 px available for plot 1 to either display or be hidden
            double remainingSpace = grid.ActualHeight - DataGridRow.ActualHeight - SeparatorRow.ActualHeight - LabelsRow.ActualHeight;
            // Graph 2 needs more than 300 px. For example, 280 px left hides graph 2 while graph 1
            // still fits.
            ProcessRow(Graph2Row, remainingSpace, 300);
            // Check this only if Plot 2 height will possibly change
            if (!Graph2Row.Height.IsStar || remainingSpace > _minRowHeight)
            {
                // Graph 1 is hidden only when 150 px or less remains.
                ProcessRow(Graph1Row, remainingSpace, _minRowHeight);
            }
        }
        #endregion Event Handler

        #region Private methods

        /// <summary>
        /// Collapses the row to zero height when space is at most size, otherwise restores one star
        /// share.
        /// </summary>
        private void ProcessRow(RowDefinition row, double remainingSpace, double size)
        {
            if (remainingSpace <= size)
            {
                row.Height = new GridLength(0);
                return;
            }
            row.Height = new GridLength(1, GridUnitType.Star);
        }
        #endregion Private methods
    }
}
