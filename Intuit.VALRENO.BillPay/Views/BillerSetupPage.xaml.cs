using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.RestClient.ResponseObjects;
using Intuit.VALRENO.BillPay.ViewModel;

namespace Intuit.VALRENO.BillPay.Views
{
    /// <summary>
    /// Credential entry for a biller account; reminderQid is the reminder the new biller is to be
    /// linked to (0: none).
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class BillerSetupPage : Page
    {
        public BillerSetupPage(Window parentWindow, Page previous, StaticBillerDetail staticBillerDetail, uint reminderQid = 0)
        {
            InitializeComponent();
            DataContext = new BillerSetupPageVm(staticBillerDetail, reminderQid)
            {
                MainModalWindow = parentWindow,
                CurrentPage = this,
                PreviousPage = previous
            };
        }

        /// <summary>
        /// The account whose security questions the service asks.
        /// </summary>
        public BillerSetupPage(Window parentWindow, BillerAccountResponse billerAccountResponse)
        {
            InitializeComponent();
            DataContext = new BillerSetupPageVm(billerAccountResponse)
            {
                MainModalWindow = parentWindow,
                CurrentPage = this
            };
        }

        /// <summary>
        /// A password box has no bindable password: it is handed over as it changes.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((BillerSetupPageVm)DataContext).Password = ((PasswordBox)sender).Password;
        }
    }
}
