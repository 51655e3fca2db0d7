using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.ViewModel;

namespace Intuit.VALRENO.BillPay.Views
{
    /// <summary>
    /// Confirms and removes a biller account with every biller of that account.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class RemoveBillerWindow : Window
    {
        public RemoveBillerWindow(BillerDetails billerDetails)
        {
            InitializeComponent();
            DataContext = new RemoveBillerWindowVm(billerDetails) { MainModalWindow = this };
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
