using System;
using System.Collections.Generic;

namespace TestExecutive.Explorer.Models
{
    /// <summary>
    /// Global figures of all runs. Yield is the passed share in percent, OrderedScriptsStatistics
    /// comes with the most run scripts first, and TimeStatistics holds one entry per month, keyed
    /// by the month's first day.
    /// </summary>
    public record TestRunStatistics(int Passed, int Failed, int Total, double Yield,
        List<TestRunScriptPassFailData> OrderedScriptsStatistics, SortedDictionary<DateTime, PassFailData> TimeStatistics);
}
