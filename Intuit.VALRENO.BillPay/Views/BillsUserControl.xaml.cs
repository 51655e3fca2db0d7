using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Threading;
using Intuit.VALRENO.BillPay.ViewModel;

namespace Intuit.VALRENO.BillPay.Views
{
    /// <summary>
    /// Bills tab: the due bills with their actions. Its data context is the panel's bills view
    /// model.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class BillsUserControl : UserControl
    {
        public BillsUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The grid's sort is kept once it has been applied, so a refreshed list gets it again.
        /// </summary>
        private void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => BillsUserControlVm.SaveSorting(BillsGrid)));
        }
    }
}
