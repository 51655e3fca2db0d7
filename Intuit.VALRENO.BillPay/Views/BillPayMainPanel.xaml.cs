using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Intuit.VALRENO.BillPay.ViewModel;

namespace Intuit.VALRENO.BillPay.Views
{
    /// <summary>
    /// The bill-pay panel the host shows: the bills tab and the billers tab.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class BillPayMainPanel : UserControl
    {
        public BillPayMainPanel()
        {
            InitializeComponent();
            DataContext = new BillPayMainPanelViewModel();
        }
    }
}
