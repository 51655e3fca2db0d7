namespace Intuit.VALRENO.Features.TaxOptimizer.Models
{
    using System;
    using System.Collections.Specialized;

    /// <summary>
    /// One investment account as the engine reports it.
    /// </summary>
    public class InvestmentAccountModel
    {
        private bool include;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public uint AccountQid { get; set; }

        public string AccountName { get; set; }

        public double Balance { get; set; }

        /// <summary>
        /// Gets or sets whether the account takes part in the analysis; a change is reported through CollectionChanged.
        /// </summary>
        public bool Include
        {
            get
            {
                return this.include;
            }

            set
            {
                this.include = value;
                var handler = this.CollectionChanged;
                if (handler != null)
                {
                    handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }

        /// <summary>
        /// Sets the include flag without reporting it.
        /// </summary>
        public bool IncludeInternal
        {
            set
            {
                this.include = value;
            }
        }

        public bool IsTaxableAccount { get; set; }

        public bool HasPlaceholders { get; set; }

        public bool HasOpenLots { get; set; }

        public bool HasCashBalance { get; set; }

        public bool AreThereValidSecurities { get; set; }

        public bool NewlyAdded { get; set; }

        /// <summary>
        /// Returns the error of an included account that has no positive balance or no valid securities, else null.
        /// </summary>
        public ValidationErrorsModel GetValidationErrors(bool allSelectedAccountsInvalid)
        {
            if (!this.include || (this.Balance > 0 && this.AreThereValidSecurities))
            {
                return null;
            }

            return new ValidationErrorsModel
                       {
                           IsCritical = allSelectedAccountsInvalid,
                           ErrorMessage = string.Format(Resources.TaxOptimizer.AccountNotValidMessage, this.AccountName)
                       };
        }
    }
}
