// Stand-in for the maker's IDEA.TestExecutive.App settings service: whether the program runs as a
// tester, which enables settings that a viewer does not need.
using Prism.Mvvm;

namespace IDEA.TestExecutive.App.Services
{
    public class SettingsService : BindableBase
    {
        private bool _isTester;

        public bool IsTester
        {
            get => _isTester;
            set => SetProperty(ref _isTester, value);
        }
    }
}
