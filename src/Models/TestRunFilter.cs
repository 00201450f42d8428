/*
 * Immutable set of test-run filter criteria, compared by value and set through object
 * initializers.
 */
using System;

namespace TestExecutive.Explorer.Models
{
    public record TestRunFilter
    {
        /// <summary>
        /// An unset date is DateTime.MinValue, because it is not nullable.
        /// </summary>
        public DateTime DateFrom { get; init; }
        public DateTime DateTo { get; init; }
        public string? Barcode { get; init; }
        public int? ScriptId { get; init; }
        public int? TesterId { get; init; }
        public int? Nest { get; init; }
        public TestRunResultType? ResultType { get; init; }
    }
}
