namespace Intuit.VALRENO.BillPay.Utility
{
    internal enum QuickActionsType
    {
        PayBill,
        AddBiller,
        AddFundAccount,
        ManageFundingAccount,
        LinkBillerToReminder,
        GetStarted,
        EditBiller,
        ManageBillerAccount,
        ManageBills,
        DashboardRefresh,
        BillerSetup,
        ErrorPage
    }

    /// <summary>
    /// Shared names differ in value from QuickActionsType: GetStarted is 1 here and 5 there, so
    /// never cast between them.
    /// </summary>
    internal enum BillerWindowType
    {
        Search,
        GetStarted,
        LinkToBiller,
        EditBiller,
        ManageBills,
        ManageBillerAccount,
        BillerRefreshProgress,
        BillerSetup
    }

    internal enum LinkType
    {
        BillerToReminder,
        ReminderToBiller
    }

    /// <summary>
    /// Numeric order is not period order: EveryTwoMonth is 10, after Custom at 9.
    /// </summary>
    internal enum BillFrequencyType
    {
        None,
        Weekly,
        EveryTwoWeeks,
        HalfAMonth,
        EveryFourWeeks,
        Monthly,
        Quarterly,
        EverySixMonth,
        Yearly,
        Custom,
        EveryTwoMonth,
        QuarterlyTax,
        Other
    }

    /// <summary>
    /// Kind of scheduled transaction behind a reminder, as the engine sends it (schTxnType).
    /// </summary>
    internal enum ReminderType
    {
    }

    /// <summary>
    /// Payment status the engine sends for a reminder's payment.
    /// </summary>
    internal enum BillerPaymentStatusType
    {
        ReadyToSend = 1
    }

    /// <summary>
    /// Kind of data carried by BillPayArgs.
    /// </summary>
    public enum BillPayDataType
    {
    }
}
