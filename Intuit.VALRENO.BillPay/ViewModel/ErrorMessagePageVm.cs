using System.Linq.Expressions;
using System.Windows;
using Intuit.VALRENO.BillPay.Helper;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.Utility;
using Intuit.VALRENO.BillPay.Views;
using Intuit.Dalvevik.Quicken.Interface.Commanding;

namespace Intuit.VALRENO.BillPay.ViewModel
{
    /// <summary>
    /// This function loads error message page and handles start over command
    /// Error message and name is decided by using error code
    /// </summary>
    class ErrorMessagePageVm : BillPayPageNavigationVm
    {
        #region Private Fields
        private string errorMessageTitle;
        private string errorMessageName;
        #endregion

        #region Public Methods
        /// <summary>
        /// This function initializes StartOver command and other properties
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMessage"></param>
        public ErrorMessagePageVm(string errorCode, string errorMessage)
        {
            // Raises the launch event before the command and texts are set, so it fires even if
            // the lookup below fails.
            TrackEvent("ErrorMessagePage/Launched");
            StartOverCommand = new DelegateCommand(OnStartOverCommand, CanStartOverCommandExecute);
            // A null result means the code is not in the table, handled by the else branch.
            ErrorsInfo errorInfo = ErrorHandlingHelper.GetErrorHandler(errorCode);
            if (errorInfo != null)
            {
                // For BAD_CREDENTIALS and ADDITIONAL_DATA_REQUIRED these three values are null,
                // because those entries define only ShortMessage.
                ErrorMessage = errorInfo.ErrorMessage;
                ErrorMessageName = errorInfo.ErrorName;
                ErrorMessageTitle = errorInfo.ErrorTitle;
            }
            else
            {
                // Falls back to showing the raw code in all three places, so the page is never
                // blank for an unknown code.
                ErrorMessage = errorCode;
                ErrorMessageName = errorCode;
                ErrorMessageTitle = errorCode;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Start Over command is called when user requests to start again adding a biller
        /// </summary>
        public DelegateCommand StartOverCommand { get; set; }

        /// <summary>
        /// Title of the error message
        /// </summary>
        public string ErrorMessageTitle
        {
            get { return errorMessageTitle; }
            set
            {
                errorMessageTitle = value;
                RaisePropertyChanged(() => ErrorMessageTitle);
            }
        }

        /// <summary>
        /// whether the static id is available
        /// </summary>
        public bool IsStaticIdAvailable
        {
            // StaticBillerId is never set in this class, so it is null unless a caller sets it.
            // Null is not "0", so the property is then true.
            get { return StaticBillerId != "0"; }
        }

        /// <summary>
        /// Verifies the bill pay session is valid and allows the user to progress
        /// </summary>
        /// <returns>true if navigation is valid</returns>
        protected override bool CanNavigateForwardExecute()
        {
            // Forward navigation also needs a non-empty static biller list, because
            // OnNavigateForwardExecuted indexes element 0.
            return BillPayHelper.Instance.StaticBillerItemList != null && BillPayHelper.Instance.StaticBillerItemList.Count > 0 && IsStaticIdAvailable;
        }
        /// <summary>
        /// to hold the value of static id
        /// </summary>
        public string StaticBillerId { get; set; }

        /// <summary>
        /// Name of the error message
        /// </summary>
        public string ErrorMessageName
        {
            get { return errorMessageName; }
            set
            {
                errorMessageName = value;
                RaisePropertyChanged(() => ErrorMessageName);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Close the window when user wants to try again
        /// 
        /// </summary>
        private void OnStartOverCommand()
        {
            TrackEvent("ErrorMessagePage/StartOver");
            // Clears the flags before closing, so the replacement dialog launched next does not
            // inherit a busy or error state.
            ShowErrorMessage = false;
            IsBusy = false;
            MainModalWindow.Close();
            Utility.Utility.LaunchBillPayDialog(QuickActionsType.AddBiller);
        }


        /// <summary>
        /// Invoked when navigate command is executed
        /// We should check whether the page is on error. We should remove the error messge
        /// </summary>
        protected override void OnNavigateForwardExecuted()
        {
            ShowErrorMessage = false;
            // Element 0 is the default when no id matches or StaticBillerId is null.
            // CanNavigateForwardExecute guarantees the list is non-empty.
            StaticBillerDetail info = BillPayHelper.Instance.StaticBillerItemList[0];
            // With no braces, only the foreach falls under this if.
            if (StaticBillerId != null)
                // verify the static is available in list
                foreach (StaticBillerDetail staticInfo in BillPayHelper.Instance.StaticBillerItemList)
                {
                    if (staticInfo.StaticBillerId == StaticBillerId)
                    {
                        info = staticInfo;
                        break;
                    }
                }
            MainModalWindow.Content = new BillerSetupPage(MainModalWindow, CurrentPage, info);
        }
       
        /// <summary>
        /// Verifies whether block should appear
        /// </summary>
        private bool CanStartOverCommandExecute()
        {
            // Start over is disabled only when StaticBillerId is exactly "0".
            return IsStaticIdAvailable;
        }
        #endregion
    }
}
