namespace Intuit.Dalvevik.Quicken.Capabilities.App
{
    public partial interface IQWAppManager
    {
        /// <summary>Stores a biller (its JSON; billerQid 0 adds it) and answers its qid.</summary>
        uint StoreBillersInformation(string billerInfo);

        /// <summary>Stores a reminder (its JSON; qid 0 adds it).</summary>
        void StoreReminderInformation(string reminderInfo);

        void ActivateBillPresentment();

        void RedrawBillTabAfterBPActivation();

        void ShowReminderHistory(uint reminderQid);

        void UnlinkBillerFromReminder(uint reminderQid);

        void ReverseAdditionalAmountUsage(uint reminderQid);

        void SetPresentmentRefreshTime();

        void SkipTransaction(uint reminderQid);

        void EnterTransaction(uint reminderQid);

        void RefreshBillers();

        /// <summary>Deletes the billers with the service's biller id.</summary>
        void DeleteBiller(string billerId);
    }
}
