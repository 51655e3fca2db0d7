using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Intuit.VALRENO.BillPay.ViewModel;

namespace Intuit.VALRENO.BillPay.Views
{
    /// <summary>
    /// Wait dialog: a message over a running bar.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class SpinningBarPopUp : Window
    {
        public SpinningBarPopUp(string messageToShow)
        {
            InitializeComponent();
            DataContext = new SpinningBarPopUpVm(messageToShow) { MainModalWindow = this };
        }
    }
}
