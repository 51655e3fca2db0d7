using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Intuit.VALRENO.BillPay.Models
{
    /// <summary>
    /// This class defines a single BillerDetails. This class is derived from a generic collection of the required object.
    /// This class has been created to add new member functions for processing the list easily.
    /// </summary>
    internal class BillerDetailsCollection : KeyedCollection<uint, BillerDetails>
    {
        #region Protected Methods

        /// <summary>
        /// Derived class overrides this function to qivve us a unique key to be used when required.
        /// </summary>
        /// <param name="item">Account from the list whose key needs to be extracted</param>
        /// <returns>Key of the account which is the primary key for the specific account</returns>
        protected override uint GetKeyForItem(BillerDetails item)
        {
            //Use BillerQid as key. Note that this should be unique across all items in the list
            return item.BillerQid;
        }
        #endregion

        /// <summary>
        /// Function to get the BillerDetails when the BillerQid is specified. This is a utility function which
        /// does null check and returns null incase the BillerId does not not exist.
        /// </summary>
        /// <param name="billerQid">BillerQid for which the BillerDetails object needs to be returned</param>
        /// <returns>Biller details corresponding to the billerQid. Null if the BillerQid doesn't exist</returns>
        public BillerDetails TryGetValue(uint billerQid)
        {
            // The key is checked first so that an unknown qid returns null instead of letting the
            // indexer throw KeyNotFoundException. Keys come from BillerQid, so adding a second
            // biller with the same BillerQid throws ArgumentException.
            return !Contains(billerQid) ? null : base[billerQid];
        }
    }
}
