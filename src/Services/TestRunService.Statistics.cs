/*
 * Turns the month-keyed pass and fail counts into two column series and a matching label axis for
 * the time chart. The series values and the labels are all read from the same SortedDictionary, so
 * index i in every array refers to the same month, in ascending order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using TestExecutive.Explorer.Models;
using TestExecutive.Explorer.Properties;

namespace TestExecutive.Explorer.Services
{
    public partial class TestRunService
    {
        /// <summary>
        /// Passed and failed runs per month as columns, with the months as the axis labels.
        /// </summary>
        private void LoadTimeStatistics(SortedDictionary<DateTime, PassFailData> timeStatistics)
        {
            // A new series collection is assigned on every load, while the axes below are cleared
            // and refilled in place.
            TimeSeries = new ObservableCollection<ISeries>
            {
                new ColumnSeries<int>
                {
                    Name = Resource.Pass,
                    Values = timeStatistics.Values.Select(m => m.Passed).ToArray(),
                    Fill = new SolidColorPaint(_passColor),
                },
                new ColumnSeries<int>
                {
                    Name = Resource.Fail,
                    Values = timeStatistics.Values.Select(m => m.Failed).ToArray(),
                    Fill = new SolidColorPaint(_failColor),
                },
            };

            // Clearing first keeps a single axis, since each load would otherwise add another one.
            TimeSeriesAxes.Clear();
            // "MMM yyyy" gives the abbreviated month name in the current culture, followed by the
            // four-digit year.
            TimeSeriesAxes.Add(new Axis { Labels = timeStatistics.Keys.Select(m => m.ToString("MMM yyyy")).ToArray() });
        }
    }
}
