/*
 * Hosts the link-to-reminder page: it builds LinkToReminderPageVm for the biller and passes the
 * unconfigured biller list, which is null when omitted, as happens when BillerEditPageVm opens
 * this page.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.VALRENO.BillPay.ViewModel;
using Intuit.VALRENO.BillPay.Resource;
using Intuit.VALRENO.BillPay.Models;

namespace Intuit.VALRENO.BillPay.Views
{
    [ExcludeFromCodeCoverage]
    internal partial class LinkToReminderPage : Page
    {
        public LinkToReminderPage(Window parent, BillerDetails biller, List<BillerDetails> unconfiguredBillerList = null)
        {
            InitializeComponent();
            DataContext = new LinkToReminderPageVm(biller)
            {
                CurrentPage = this,
                UnconfiguredBillerList = unconfiguredBillerList,
                MainModalWindow = parent
            };

        }
    }
}
