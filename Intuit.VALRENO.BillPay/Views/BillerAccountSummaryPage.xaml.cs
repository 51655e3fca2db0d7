/*
 * Code-behind of the summary page. It gives its view model the billers to list, the window as host
 * and itself as current page. It keeps the window so the close button can shut it.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.ViewModel;

namespace Intuit.VALRENO.BillPay.Views
{
    /// <summary>
    /// The billers of the accounts just added, each with its reminder link.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class BillerAccountSummaryPage : Page
    {
        private readonly Window parentWindow;

        public BillerAccountSummaryPage(Window parentWindow, List<BillerDetails> unconfiguredBillerList)
        {
            InitializeComponent();
            this.parentWindow = parentWindow;
            DataContext = new BillerAccountSummaryPageVm(unconfiguredBillerList)
            {
                MainModalWindow = parentWindow,
                CurrentPage = this
            };
        }

        /// <summary>
        /// Closing the window ends the whole dialog flow, not just this page.
        /// </summary>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            parentWindow.Close();
        }
    }
}
