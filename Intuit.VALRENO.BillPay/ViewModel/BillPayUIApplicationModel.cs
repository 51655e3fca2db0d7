/*
 * Names five bill-pay dialog kinds and three processing states: Processing, Succeed and Failed.
 */
namespace Intuit.VALRENO.BillPay.ViewModel
{
    internal enum BillPayDialogType
    {
        FundingAccountFlow,
        BillerFlow,
        PaymentFlow,
        FundingAccountSummary,
        ReminderFlow
    }

    internal enum ProcessingState
    {
        Processing,
        Succeed,
        Failed
    }
}
