/*
 * Hosts the link-to-biller page: it builds LinkToBillerPageVm from the unconfigured billers, the
 * reminder qid and an already fetched biller account response, then sets this page and the window
 * on it.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Intuit.Dalvevik.Quicken.Interface;
using System.Windows.Controls;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.RestClient.ResponseObjects;
using Intuit.VALRENO.BillPay.ViewModel;

namespace Intuit.VALRENO.BillPay.Views
{
    [ExcludeFromCodeCoverage]
    internal partial class LinkToBillerPage : Page
    {
        public LinkToBillerPage(Window parentWindow, List<BillerDetails> unconfiguredBillerList, uint reminderQid, BillerAccountResponse billerAccountResponseInfo)
        {
            InitializeComponent();
            LinkToBillerPageVm viewModel = new LinkToBillerPageVm(unconfiguredBillerList, reminderQid, billerAccountResponseInfo)
            {
                CurrentPage = this,
                MainModalWindow = parentWindow
            };
            // The DataContext is assigned only after the initializer has set the page and window,
            // so bindings see a complete view model.
            DataContext = viewModel;
        }       
    }
}
