/*
 * Keeps a bindable busy flag and status message that change only through the two Report methods,
 * each raising change notifications via SetProperty.
 */
using Prism.Mvvm;

namespace TestExecutive.Explorer.Services
{
    public class StatusService : BindableBase
    {
        #region Prop Backers

        private bool _isBusy;
        private string _status;

        #endregion
        #region Properties - General

        public bool IsBusy
        {
            get { return _isBusy; }
            private set { SetProperty(ref _isBusy, value); }
        }

        public string Status
        {
            get { return _status; }
            private set { SetProperty(ref _status, value); }
        }

        #endregion

        public StatusService() { }

        public void ReportNotBusy(string message)
        {
            // The message is set before the flag, so anything reacting to IsBusy already sees the
            // new Status.
            Status = message;
            IsBusy = false;
        }

        public void ReportBusy(string message)
        {
            Status = message;
            IsBusy = true;
        }


    }
}
