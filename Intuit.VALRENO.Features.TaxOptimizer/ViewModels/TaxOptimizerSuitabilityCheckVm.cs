/*
 * Builds the pass/fail checks shown before the tax optimizer can continue, all computed once in
 * the constructor from the shared TaxOptimizerHelper.Instance account and household data. The
 * constructor counts taxable and placeholder accounts, formats three message strings and derives
 * the asset-class and target-allocation flags. Continue is enabled only when a taxable account
 * exists, classified holdings reach the threshold and the target has no unclassified part. The
 * bool properties raise change notifications but the message properties do not, so the view reads
 * the messages as the constructor first set them.
 */
namespace Intuit.VALRENO.Features.TaxOptimizer.ViewModels
{
    using Intuit.VALRENO.Features.TaxOptimizer.Models;
    using Intuit.Dalvevik.Quicken.Interface.App;
    using System;

    /// <summary>
    /// implements <see cref="TaxOptimizerSuitabilityCheckVm"/>
    /// </summary>
    internal class TaxOptimizerSuitabilityCheckVm : ViewModelBase
    {
        /// <summary>
        /// indicates whether the taxable account exists or not.
        /// </summary>
        private bool hasTaxableInvAccount;

        /// <summary>
        /// indicates whether the accounts have place holders or not.
        /// </summary>
        private bool hasPlaceHolders;

        /// <summary>
        /// checks whether the actual allocation gt equal 95 or not.
        /// </summary>
        private bool hasAssetClassesForAll;

        /// <summary>
        /// whether all accounts target allocation is configured or not.
        /// </summary>
        private bool hasTargetAllocation;

        /// <summary>
        /// enable or disables the continue button.
        /// </summary>
        private bool isContinueEnabled;

        public TaxOptimizerSuitabilityCheckVm()
        {
            // Both counts start at zero, so with no accounts each flag stays false and each
            // message is formatted with 0 and the plural suffix.
            int taxableAccCount = 0, placeholdersCount = 0;
            foreach (InvestmentAccountModel inv in TaxOptimizerHelper.Instance.InvestmentAccountsData.InvestmentAccountModelList)
            {
                if (inv.IsTaxableAccount)
                {
                    HasTaxableInvAccount = true;
                    taxableAccCount++;
                }
                if (inv.HasPlaceholders)
                {
                    HasPlaceHolders = true;
                    placeholdersCount++;
                }
            }
            // The last format argument is a plural suffix: empty for exactly one account, "s" for
            // any other count, including zero.
            if (1 == taxableAccCount)
            {
                HasTaxableInvAccountMessage = string.Format(
                    Resources.TaxOptimizer.TaxableInvAccountMessage,
                    taxableAccCount,
                    "");
            }
            else
            {
                HasTaxableInvAccountMessage = string.Format(
                    Resources.TaxOptimizer.TaxableInvAccountMessage,
                    taxableAccCount,
                    "s");
            }
            if (1 == placeholdersCount)
            {
                HasPlaceHoldersMessage = string.Format(
                    Resources.TaxOptimizer.PlaceHoldersMessage,
                    placeholdersCount,
                    "");
            }
            else
            {
                HasPlaceHoldersMessage = string.Format(
                    Resources.TaxOptimizer.PlaceHoldersMessage,
                    placeholdersCount,
                    "s");
            }

            // The unclassified share is a fraction, not a percent: 0.05 or less passes, so 0.04
            // sets the flag and 0.06 leaves it false.
            if (0.05 >=
                TaxOptimizerHelper.Instance.InvestmentAccountsData.HouseHoldData.ActualUnclassified)
            {
                HasAssetClassesForAll = true;
            }

            // Turns the unclassified fraction into a whole classified percent; for 0.03, (1 -
            // 0.03) * 100 rounds to 97. Convert.ToInt32 rounds halves to even, so 87.5 gives 88.
            int classifiedPercent = Convert.ToInt32((1 - TaxOptimizerHelper.Instance.InvestmentAccountsData.HouseHoldData.ActualUnclassified) * 100);
            HasAssetClassesMessage = string.Format(
                Resources.TaxOptimizer.AssetClassDefinedMessage,
                classifiedPercent);

            // The target allocation must have no unclassified share at all, since this is an exact
            // comparison with zero.
            if (0 == TaxOptimizerHelper.Instance.InvestmentAccountsData.HouseHoldData.TargetUnclassified)
            {
                HasTargetAllocation = true;
            }
            // Placeholders do not block Continue; only the other three checks take part. This
            // reads the backing fields, which the setters above have already assigned.
            IsContinueEnabled = hasTaxableInvAccount && hasAssetClassesForAll && hasTargetAllocation;
        }

        public bool HasTaxableInvAccount
        {
            get
            {
                return hasTaxableInvAccount;
            }
            set
            {
                hasTaxableInvAccount = value;
                RaisePropertyChanged(() => HasTaxableInvAccount);
            }
        }

        public bool HasPlaceHolders
        {
            get
            {
                return hasPlaceHolders;
            }
            set
            {
                hasPlaceHolders = value;
                RaisePropertyChanged(() => HasPlaceHolders);
            }
        }

        public bool HasAssetClassesForAll
        {
            get
            {
                return hasAssetClassesForAll;
            }
            set
            {
                hasAssetClassesForAll = value;
                RaisePropertyChanged(() => HasAssetClassesForAll);
            }
        }

        public bool HasTargetAllocation
        {
            get
            {
                return hasTargetAllocation;
            }
            set
            {
                hasTargetAllocation = value;
                RaisePropertyChanged(() => HasTargetAllocation);
            }
        }

        public bool IsContinueEnabled
        {
            get
            {
                return isContinueEnabled;
            }
            set
            {
                isContinueEnabled = value;
                RaisePropertyChanged(() => IsContinueEnabled);
            }
        }

        public string HasTaxableInvAccountMessage { get; set; }

        public string HasPlaceHoldersMessage { get; set; }

        public string HasAssetClassesMessage { get; set; }
    }
}
