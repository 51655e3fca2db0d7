namespace Intuit.VALRENO.BillPay.ViewModel
{
    using System;
    using System.Windows;

    using Intuit.VALRENO.BillPay.Models;

    using Intuit.Dalvevik.Quicken.Capabilities.App;
    using Intuit.Dalvevik.Quicken.Interface;
    using Intuit.Dalvevik.Quicken.Interface.App;
    using Intuit.Dalvevik.Quicken.Interface.Commanding;
    using Intuit.Dalvevik.Quicken.Interface.ErrorReport;

    /// <summary>
    /// This is a View Model Base class that provides common properties and methods among view models in the Regular App.
    /// </summary>
    abstract internal class BillPayPagesBaseVm : ViewModelBase
    {
        /// <summary>
        /// The behavior tracker
        /// </summary>
        private readonly IBehaviorTracker behaviorTracker;

        /// <summary>
        /// The error report
        /// </summary>
        private readonly IErrorReport errorReport;

        /// <summary>
        /// Defines if application is busy processing some task or not which should stop all the UI events.
        /// </summary>
        private bool isBusy;

        /// <summary>
        /// Defines if the current view model should entry animations or not.
        /// </summary>
        private bool entryMode;

        /// <summary>
        /// Defines if the current view model should exit animations or not.
        /// </summary>
        private bool exitMode;

        /// <summary>
        /// Initializes a new instance of the BillPayPagesBaseVm class.
        /// </summary>
        protected BillPayPagesBaseVm()
        {
            // Commands initializations
            NavigateForwardCommand = new DelegateCommand(OnNavigateForwardExecuted, CanNavigateForwardExecute);
            // Both commands always start enabled, because the default can-execute overrides return
            // true.
            NavigateBackCommand = new DelegateCommand(OnNavigateBackExecuted, CanNavigateBackExecute);
            behaviorTracker = IoC.Resolve<IBehaviorTracker>("Intuit.Dalvevik.Quicken.Interface.App.IBehaviorTracker");
            errorReport = IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport");
        }

        /// <summary>
        /// Child should call this in their constructors in order to let WindowView class now that window title has been
        /// changed and should be updated in the chrome. 
        /// </summary>
        public virtual string WindowTitle { get; protected set; }

        /// <summary>
        /// This button command navigates user to the next page.
        /// </summary>
        public DelegateCommand NavigateForwardCommand { get; set; }

        /// <summary>
        /// This button command navigates user to the previous page.
        /// </summary>
        public DelegateCommand NavigateBackCommand { get; set; }

        /// <summary>
        /// Gets or sets the selected FA.
        /// </summary>
        protected FundingAccountDetails SelectedFundingAccount { get; set; }

        /// <summary>
        /// This property decides weather or not controls in the view should be in disable state. For instance after pressing Next Button in Connect page, this should be set
        /// to true since there is no way that user can cancel processing a premier request or going to the next page if it is already in progress.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                isBusy = value;
                // Change notification fires before the derived class hook runs.
                RaisePropertyChanged(() => IsBusy);

                OnIsBusySet();
            }
        }

        /// <summary>
        /// Describe the mode of the current view.
        /// </summary>
        public bool EntryMode
        {
            get
            {
                return entryMode;
            }
            set
            {
                entryMode = value;
                // Setting EntryMode always sets ExitMode to its opposite, which also triggers
                // OnEntryExitSet.
                ExitMode = !entryMode;
                RaisePropertyChanged(() => EntryMode);
            }
        }

        /// <summary>
        /// Describe the mode of the current view.
        /// </summary>
        public bool ExitMode
        {
            get
            {
                return exitMode;
            }

            set
            {
                exitMode = value;
                RaisePropertyChanged(() => ExitMode);

                OnEntryExitSet();
            }
        }

        /// <summary>
        /// Gets or sets Main modal window to navigate to Utility page and close
        /// </summary>
        public Window MainModalWindow { get; set; }

        /// <summary>
        /// When adding children behavior it will be called in entry and exit of the page.
        /// </summary>
        protected virtual void OnEntryExitSet()
        {
        }

        /// <summary>
        /// When used by derived classes, If defined, it will be called in IsBusy of the page.
        /// </summary>
        protected virtual void OnIsBusySet()
        {
        }

        /// <summary>
        /// When used by derived classes, If defined, it will be called when executing OnNavigateBackExecuted.
        /// </summary>
        protected virtual void OnNavigateBackExecuted()
        {
        }

        /// <summary>
        /// When used by derived classes, If defined, it will be called when executing OnNavigateForwardExecuted.
        /// </summary>
        protected virtual void OnNavigateForwardExecuted()
        {
        }

        /// <summary>
        /// Returns true if Navigate back command should be enabled, false otherwise.
        /// </summary>
        /// <returns>Returns true if Navigate back command should be enabled, false otherwise.</returns>
        protected virtual bool CanNavigateBackExecute()
        {
            return true;
        }

        /// <summary>
        /// Returns true if Navigate forward command should be enabled, false otherwise.
        /// </summary>
        /// <returns>Returns true if Navigate forward command should be enabled, false otherwise.</returns>
        protected virtual bool CanNavigateForwardExecute()
        {
            return true;
        }

        /// <summary>
        /// Track the UI Actions
        /// </summary>
        /// <param name="eventData">Track the event. Follow standard nomenclature. Page/Action/Complete or Fail -  for example - OnlineAccountSetup/ChooseLoginTypeFI/FinishSuccess</param>
        protected void TrackEvent(string eventData)
        {
            // Every event is prefixed with the bill presentment resource string, so eventData
            // should start at the page level.
            behaviorTracker.TrackFeatureEvent(Resource.BillPayResource.BillPresentmentString + "/" + eventData);
        }

        /// <summary>
        /// Logs data in the error report.
        /// </summary>
        /// <param name="logData">Log Data</param>
        /// <param name="logType">Type of log</param>
        protected void LogData(string logData, logType logType = logType.Trace)
        {
            if (logType == logType.Error)
            {
                // Each error log also records a failure event in the tracker.
                TrackEvent("Failed/ErrorInBPS");
            }

            errorReport.LogData(logData, logType);
        }

        /// <summary>
        /// Returns true if we can close the window. Override if you have extra reasons, such as all windows must fire PropertyChange.
        /// </summary>
        /// <returns>Returns true if we can close the window, false otherwise.</returns>
        public virtual bool CanCloseWindow()
        {
            // The window cannot close while a task is running.
            return !IsBusy;
        }
    }
}
