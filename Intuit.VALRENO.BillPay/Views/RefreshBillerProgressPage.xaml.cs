/*
 * Builds a WPF page that creates its own view model from an optional biller id, gives it this page
 * and the owning window, then binds to it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Intuit.VALRENO.BillPay.ViewModel;

namespace Intuit.VALRENO.BillPay.Views
{
    /// <summary>
    /// Interaction logic for RefreshBillerProgressPage.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class RefreshBillerProgressPage : Page
    {
        #region constructor
        public RefreshBillerProgressPage(Window parentWindow, uint billerQid = 0)
        {
            InitializeComponent();

            // create ViewModel
            RefreshBillerProgressPageVm vm = new RefreshBillerProgressPageVm(billerQid)
            {
                CurrentPage = this,
                MainModalWindow = parentWindow
            };

            // Assigned last, so the bindings first see a view model that already holds the page
            // and window.
            DataContext = vm;
        }

        #endregion
    }
}
