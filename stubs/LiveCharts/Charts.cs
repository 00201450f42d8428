// Stand-in for LiveCharts' WPF controls (LiveChartsCore.SkiaSharpView.WPF is not served by the
// package registry): the package's in-memory charts drawn into the control as an image.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView.SKCharts;
using SkiaSharp;

namespace LiveChartsCore.SkiaSharpView.WPF
{
    /// <summary>
    /// Draws the chart at the control's size; it redraws on resize and, while loaded, every second
    /// so that changed data shows.
    /// </summary>
    public abstract class ChartControl<TChart> : FrameworkElement where TChart : InMemorySkiaSharpChart, new()
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(IEnumerable<ISeries>), typeof(ChartControl<TChart>));

        protected readonly TChart Chart = new TChart();

        protected ChartControl()
        {
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (s, e) => InvalidateVisual();
            Loaded += (s, e) => timer.Start();
            Unloaded += (s, e) => timer.Stop();
        }

        public IEnumerable<ISeries> Series
        {
            get => (IEnumerable<ISeries>)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        /// <summary>
        /// Hands the control's data on to the in-memory chart; false when there is nothing it can draw.
        /// </summary>
        protected abstract bool Apply();

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Series == null || ActualWidth < 1 || ActualHeight < 1 || !Apply())
            {
                return;
            }
            Chart.Width = (int)ActualWidth;
            Chart.Height = (int)ActualHeight;
            using var stream = new MemoryStream();
            Chart.SaveImage(stream, SKEncodedImageFormat.Png, 100);
            stream.Position = 0;
            drawingContext.DrawImage(BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad), new Rect(RenderSize));
        }
    }

    public class PieChart : ChartControl<SKPieChart>
    {
        protected override bool Apply()
        {
            if (Chart.Series != Series)
            {
                Chart.Series = Series;
            }
            return true;
        }
    }

    public class CartesianChart : ChartControl<SKCartesianChart>
    {
        public static readonly DependencyProperty XAxesProperty = DependencyProperty.Register(
            nameof(XAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart));

        public IEnumerable<ICartesianAxis> XAxes
        {
            get => (IEnumerable<ICartesianAxis>)GetValue(XAxesProperty);
            set => SetValue(XAxesProperty, value);
        }

        /// <summary>
        /// The in-memory chart can't draw with an empty axes list (as before the data is loaded).
        /// </summary>
        protected override bool Apply()
        {
            if (Chart.Series != Series)
            {
                Chart.Series = Series;
            }
            if (XAxes == null)
            {
                return true;
            }
            if (Chart.XAxes != XAxes)
            {
                Chart.XAxes = XAxes;
            }
            return XAxes.Any();
        }
    }
}
