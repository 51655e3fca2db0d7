/*
 * Names two inquiry kinds, Auto and Manual, with default values zero and one.
 */
namespace Intuit.VALRENO.BillPay.RestClient
{
    internal enum InquiryType
    {
        Auto,
        Manual
    }
}
