/*
 * View model of the success page after linking. The biller's name with last digits and its amount
 * due are read from the given biller on each get. The payee name is stored once, and launch and
 * close are logged as tracked events.
 */
namespace Intuit.VALRENO.BillPay.ViewModel
{
    using Intuit.VALRENO.BillPay.Models;

    /// <summary>
    /// Confirms a biller now linked to a reminder; forward closes the window.
    /// </summary>
    internal class LinkSuccessMessageVm : BillPayPagesBaseVm
    {
        private readonly BillerDetails biller;

        public LinkSuccessMessageVm(BillerDetails biller, string payeeName)
        {
            TrackEvent("LinkSuccessPage/Launched");
            this.biller = biller;
            PayeeName = payeeName;
        }

        public string BillerName
        {
            get { return biller.BillerNameWithLastDigits; }
        }

        public string AmountDueDisplay
        {
            get { return biller.AmountDueDisplay; }
        }

        public string PayeeName { get; private set; }

        protected override void OnNavigateForwardExecuted()
        {
            TrackEvent("LinkSuccessPage/Closed");
            MainModalWindow.Close();
        }
    }
}
