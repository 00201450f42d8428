// Stand-in for the maker's IDEA.CommonModels statistics: bindable pass/fail counts.
using IDEA.CommonModels.Statistics.Interfaces;
using Prism.Mvvm;

namespace IDEA.CommonModels.Statistics.Interfaces
{
    public interface IPassFailData
    {
        int Passed { get; }
        int Failed { get; }
    }
}

namespace IDEA.CommonModels.Statistics
{
    public class PassFailStatistics : BindableBase
    {
        private int _passed;
        private int _failed;

        public int Passed
        {
            get => _passed;
            set => SetProperty(ref _passed, value);
        }

        public int Failed
        {
            get => _failed;
            set => SetProperty(ref _failed, value);
        }

        public void LoadStatistics(IPassFailData data)
        {
            Passed = data.Passed;
            Failed = data.Failed;
        }

        public void Reset()
        {
            Passed = 0;
            Failed = 0;
        }
    }
}
