/*
 * Hosts the link-now start page: it passes the show flag and the reminder qid, which is 0 when
 * omitted, to LinkNowGetStartedPageVm, along with the window, this page and the previous page for
 * navigation.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.VALRENO.BillPay.ViewModel;

namespace Intuit.VALRENO.BillPay.Views
{
    [ExcludeFromCodeCoverage]
    internal partial class LinkNowGetStartedPage : Page
    {        
        public LinkNowGetStartedPage(Window parent, Page previous, bool showLinkItNowPage, uint reminderQid = 0)
        {
            InitializeComponent();
            DataContext = new LinkNowGetStartedPageVm(showLinkItNowPage,reminderQid)
            {
                MainModalWindow = parent, 
                CurrentPage = this,
                PreviousPage = previous
            };
        }
    }
}
