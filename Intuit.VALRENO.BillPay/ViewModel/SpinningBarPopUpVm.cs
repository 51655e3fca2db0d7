using System.Linq.Expressions;

namespace Intuit.VALRENO.BillPay.ViewModel
{
    /// <summary>
    /// View model of the pop up that shows a spinning bar with a message
    /// while long operations are being performed.
    /// </summary>
    class SpinningBarPopUpVm : BillPayPageNavigationVm
    {
        #region Private Members
        //text to display when we do long operations
   

        private string processingMessage;
        #endregion

        #region Public Methods
        /// <summary>
        /// initialize class
        /// </summary>
        public SpinningBarPopUpVm(string messageToShow)
        {
            // Sets the text through the property so bound views are notified.
            ProcessingMessage = messageToShow;
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Text to display while long operations are being performed
        /// </summary>
        public string ProcessingMessage
        {
            get { return processingMessage; }
            set
            {
                processingMessage = value;
                RaisePropertyChanged(() => ProcessingMessage);
            }
        }
        #endregion
    }
}
