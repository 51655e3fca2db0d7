namespace Intuit.VALRENO.Features.TaxOptimizer.Models
{
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;

    /// <summary>
    /// The investment accounts offered for the analysis.
    /// </summary>
    public class InvestmentAccountModelCollection : ObservableCollection<InvestmentAccountModel>
    {
        /// <summary>
        /// Tells the listeners that the accounts changed in place.
        /// </summary>
        public void RaiseCollectionChangedEvent()
        {
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
