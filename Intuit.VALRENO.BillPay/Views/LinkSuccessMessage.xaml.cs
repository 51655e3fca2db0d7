/*
 * Hosts the link success page: it wraps the biller and payee name in LinkSuccessMessageVm with the
 * host window; payeeName is empty when the caller omits it, and no CurrentPage is set.
 */
using System.Windows;
using System.Windows.Controls;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.VALRENO.BillPay.ViewModel;
using Intuit.VALRENO.BillPay.Models;
using System.Diagnostics.CodeAnalysis;

namespace Intuit.VALRENO.BillPay.Views
{
    [ExcludeFromCodeCoverage]
    internal partial class LinkSuccessMessage : Page
    {
        public LinkSuccessMessage(Window parentWindow, BillerDetails biller, string payeeName="")
        {
            InitializeComponent();
            DataContext = new LinkSuccessMessageVm(biller, payeeName)
                {
                    MainModalWindow = parentWindow
                };
        }
    }
}
