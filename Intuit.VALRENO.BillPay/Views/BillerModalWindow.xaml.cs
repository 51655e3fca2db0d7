using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.RestClient.ResponseObjects;
using Intuit.VALRENO.BillPay.Utility;

namespace Intuit.VALRENO.BillPay.Views
{
    /// <summary>
    /// The one modal window of the bill-pay dialogs: its content is the page of the flow, and each
    /// page replaces it with the next one.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class BillerModalWindow : Window
    {
        private BillerModalWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the first page of the flow the window type names; billPayData is the reminder or
        /// biller qid that page works on.
        /// </summary>
        public BillerModalWindow(BillerWindowType windowType, uint billPayData) : this()
        {
            switch (windowType)
            {
                case BillerWindowType.Search:
                    Content = new BillersSearchPage(this, null, billPayData);
                    break;
                case BillerWindowType.GetStarted:
                    Content = new GetStartedPage(this);
                    break;
                case BillerWindowType.LinkToBiller:
                    Content = new LinkNowGetStartedPage(this, null, true, billPayData);
                    break;
                case BillerWindowType.EditBiller:
                    Content = new BillerEditPage(this, billPayData);
                    break;
                case BillerWindowType.ManageBills:
                    Content = new BillersUserControl(this);
                    break;
                case BillerWindowType.ManageBillerAccount:
                    Content = new ManageBillersPage(this);
                    break;
                case BillerWindowType.BillerRefreshProgress:
                    Content = new RefreshBillerProgressPage(this, billPayData);
                    break;
            }
        }

        public BillerModalWindow(object windowContent) : this()
        {
            Content = windowContent;
        }

        public BillerModalWindow(StaticBillerDetail staticBillerDetail) : this()
        {
            Content = new BillerSetupPage(this, null, staticBillerDetail, 0);
        }

        public BillerModalWindow(BillerAccountResponse billerAccountResponse) : this()
        {
            Content = new BillerSetupPage(this, billerAccountResponse);
        }

        public BillerModalWindow(string errorMessage) : this()
        {
            Content = new ErrorMessagePage(this, errorMessage, null, null);
        }

        public BillerModalWindow(BillerDetails billerDetails) : this()
        {
            Content = new LinkToReminderPage(this, billerDetails);
        }
    }
}
