/*
 * Lists four bill models, which take default values zero through three in declared order.
 */
namespace Intuit.VALRENO.BillPay.RestClient
{
    internal enum Model
    {
        RegularBill,
        Loan,
        Insurance,
        CreditCard
    }
}
