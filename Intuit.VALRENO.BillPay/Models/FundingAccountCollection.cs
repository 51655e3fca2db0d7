/*
 * Keys funding accounts by Qid for lookup by number; TryGetValue returns null for an unknown Qid
 * where the indexer would throw, and duplicate Qids are rejected on add.
 */
namespace Intuit.VALRENO.BillPay.Models
{
    internal class FundingAccountCollection : System.Collections.ObjectModel.KeyedCollection<
                                            uint, FundingAccountDetails>
    {
        /// <summary>
        /// Helper that returns Qid
        /// </summary>
        protected override uint GetKeyForItem(FundingAccountDetails item)
        {
            return item.Qid;
        }

        public FundingAccountDetails TryGetValue(uint accountQid)
        {
            if (!Contains(accountQid))
                return null;
            return this[accountQid];
        }
    }
}
