/*
 * Hosts the biller edit page: it builds a BillerEditPageVm for the given biller qid and gives it
 * the window and this page, which its commands use to navigate and close.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.VALRENO.BillPay.ViewModel;

namespace Intuit.VALRENO.BillPay.Views
{
    [ExcludeFromCodeCoverage]
    internal partial class BillerEditPage : Page
    {
        public BillerEditPage(Window parentWindow, uint qid)
        {
            InitializeComponent();
            DataContext = new BillerEditPageVm(qid)
                {
                    MainModalWindow = parentWindow,
                    CurrentPage = this
                };            
        }
    }
}
