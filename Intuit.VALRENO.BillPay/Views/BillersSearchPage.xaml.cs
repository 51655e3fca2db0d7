using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Intuit.VALRENO.BillPay.ViewModel;

namespace Intuit.VALRENO.BillPay.Views
{
    /// <summary>
    /// Search of the service's billers; adding one opens its setup page. reminderQid is the
    /// reminder the new biller is to be linked to (0: none).
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class BillersSearchPage : Page
    {
        public BillersSearchPage(Window parentWindow, Page previous, uint reminderQid)
        {
            InitializeComponent();
            DataContext = new BillersSearchPageVm(reminderQid)
            {
                MainModalWindow = parentWindow,
                CurrentPage = this,
                PreviousPage = previous
            };
        }
    }
}
