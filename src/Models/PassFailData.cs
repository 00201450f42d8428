/*
 * Immutable pair of passed and failed counts, exposed through IPassFailData.
 */
using IDEA.CommonModels.Statistics.Interfaces;

namespace TestExecutive.Explorer.Models
{
    public record PassFailData(int Passed, int Failed)
        : IPassFailData;
}
