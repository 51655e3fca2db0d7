namespace Intuit.VALRENO.BillPay.Models
{
    /// <summary>
    /// Due state of a bill, as the engine sends it (a number) and as the service's paid status maps
    /// to it. Done is the service's FULL, the same state as Paid.
    /// </summary>
    public enum BillerStatus
    {
        NotDueYet,
        DueSoon,
        DueToday,
        Overdue,
        Paid,
        Done = Paid
    }
}
