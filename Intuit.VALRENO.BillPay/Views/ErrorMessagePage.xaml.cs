using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Intuit.VALRENO.BillPay.ViewModel;

namespace Intuit.VALRENO.BillPay.Views
{
    /// <summary>
    /// Error page of a bill-pay dialog: the texts of the error code, try again (the setup page of
    /// the biller staticId names), start over, close.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class ErrorMessagePage : Page
    {
        private readonly Window parentWindow;

        public ErrorMessagePage(Window parentWindow, string errorCode, string staticId, string errorMessage)
        {
            InitializeComponent();
            this.parentWindow = parentWindow;
            DataContext = new ErrorMessagePageVm(errorCode, errorMessage)
            {
                MainModalWindow = parentWindow,
                CurrentPage = this,
                StaticBillerId = staticId
            };
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            parentWindow.Close();
        }
    }
}
