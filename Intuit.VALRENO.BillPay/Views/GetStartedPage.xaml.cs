using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Intuit.VALRENO.BillPay.Views
{
    /// <summary>
    /// First page of the get-started window: leads to the biller search, which can come back here.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class GetStartedPage : Page
    {
        private readonly Window parentWindow;

        public GetStartedPage(Window parentWindow)
        {
            InitializeComponent();
            this.parentWindow = parentWindow;
        }

        private void OnSearch(object sender, RoutedEventArgs e)
        {
            parentWindow.Content = new BillersSearchPage(parentWindow, this, 0);
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            parentWindow.Close();
        }
    }
}
