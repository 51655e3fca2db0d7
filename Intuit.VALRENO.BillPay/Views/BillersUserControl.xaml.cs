using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Intuit.VALRENO.BillPay.ViewModel;

namespace Intuit.VALRENO.BillPay.Views
{
    /// <summary>
    /// The billers with their edit and remove actions; parentWindow is the window it shows in
    /// (null in the main panel's tab).
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class BillersUserControl : UserControl
    {
        public BillersUserControl()
            : this(null)
        {
        }

        public BillersUserControl(Window parentWindow)
        {
            InitializeComponent();
            DataContext = new BillersUserControlVm { MainModalWindow = parentWindow };
        }

        /// <summary>
        /// The grid's sort is kept once it has been applied, so a refreshed list gets it again.
        /// </summary>
        private void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => BillersUserControlVm.SaveSorting(BillersGrid)));
        }
    }
}
