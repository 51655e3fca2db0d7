using Intuit.VALRENO.BillPay.Resource;
using Intuit.VALRENO.BillPay.Utility;
using Intuit.Dalvevik.Quicken.Interface.Commanding;

namespace Intuit.VALRENO.BillPay.ViewModel
{
    /// <summary>
    /// Biilpay MainPanel VM(Main Page)
    /// </summary>
    internal class BillPayMainPanelViewModel:BillPayPagesBaseVm
    {
        #region Constructor
        /// <summary>
        /// BillPayMainPanelViewModel
        /// </summary>
        public BillPayMainPanelViewModel()
        {
            // Create bills user control view model
            BillsViewModel = new BillsUserControlVm();
            // Setting the index goes through the setter, so the tab launch is tracked once at
            // construction.
            SelectedTabIndex = 0;
        }
        #endregion Constructor

        #region Public Properties
        /// <summary>
        /// Bills user control view model
        /// </summary>
        public BillsUserControlVm BillsViewModel
        {
            get;
            private set;
        }
       
        private int selectedTabIndex;
        /// <summary>
        /// Selected tab index property
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                return selectedTabIndex;
            }
            set
            {
                selectedTabIndex = value;
                RaisePropertyChanged(() => SelectedTabIndex);
                // Tracked on every assignment, including re-selecting the same tab.
                TrackEvent("BillsTab/Launched");
            }
        }
        #endregion Public Properties
    }
}
