using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.ViewModel;

namespace Intuit.VALRENO.BillPay.Views
{
    /// <summary>
    /// A new reminder for a biller: payee, due date, frequency and paying account.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class AddReminderSetup : Page
    {
        public AddReminderSetup(Window parentWindow, BillerDetails biller, List<BillerDetails> unconfiguredBillerList)
        {
            InitializeComponent();
            DataContext = new AddReminderVm(parentWindow, biller)
            {
                CurrentPage = this,
                UnconfiguredBillerList = unconfiguredBillerList
            };
        }
    }
}
