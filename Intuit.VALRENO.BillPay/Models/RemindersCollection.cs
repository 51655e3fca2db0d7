namespace Intuit.VALRENO.BillPay.Models
{
    using System.Collections.ObjectModel;

    using Intuit.Dalvevik.Quicken.Interface;

    /// <summary>
    /// Collection of raw reminders
    /// </summary>
    internal class RemindersCollection : KeyedCollection<uint, Reminders>
    {
        /// <summary>
        /// Gets key for the reminder provided.
        /// </summary>
        /// <param name="item">Reminder reference</param>
        /// <returns>Key of the reminder</returns>
        protected override uint GetKeyForItem(Reminders item)
        {
            // Reminders are keyed by BillQid, so adding two reminders with the same BillQid
            // throws.
            return item.BillQid;
        }

        /// <summary>
        /// Looks if reminder with the reminder id specified is already in the list. If yes, it returns that
        /// else it returns null. Caller then performs action accordingly. 
        /// </summary>
        /// <param name="reminderQid">Reminder Qid to look for.</param>
        /// <returns>If found, it returns reminder with the reminderId else null</returns>
        public Reminders TryGetValue(uint reminderQid)
        {
            // A missing key returns null instead of throwing, as the indexer would.
            if (!this.Contains(reminderQid))
            {
                // no need to log, since caller will check for null.
                return null;
            }

            return this[reminderQid];
        }
    }
}
