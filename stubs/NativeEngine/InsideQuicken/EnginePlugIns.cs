// Stand-in for what the engine (qw.dll) does with its plug-in panels: it hands the tax optimizer
// the investment accounts and household shares of its data file QMenu.txt, and shows the tax
// optimizer and bill-pay panels in windows owned by the main window; a hidden tax optimizer panel
// answers the drift-alert check.
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using Intuit.VALRENO.BillPay.Views;
using Intuit.VALRENO.Features.TaxOptimizer.Models;
using Intuit.VALRENO.Features.TaxOptimizer.Views;
using QuickenInteropNS;

namespace InsideQuicken
{
    internal static class EnginePlugIns
    {
        private static TaxOptimizerMainPanel alertsPanel;

        internal static string ShowTaxOptimizer()
        {
            HandInvestmentAccounts();
            OwnedWindow("Tax Optimizer", new TaxOptimizerMainPanel()).Show();
            return "shown";
        }

        /// <summary>
        /// The first call makes the hidden panel, which signs on and sends the analysis of the
        /// accounts; once its page is loaded, a call asks it for the alerts, whose answer reaches
        /// the engine's LocationAndAllocationDriftAlerts.
        /// </summary>
        internal static string AskDriftAlerts()
        {
            if (alertsPanel == null)
            {
                HandInvestmentAccounts();
                alertsPanel = new TaxOptimizerMainPanel(true);
                new WindowInteropHelper(OwnedWindow("Tax Optimizer", alertsPanel)).EnsureHandle();
            }
            if (!alertsPanel.IsBrowserReadyToRunningScripts())
            {
                return "the hidden panel is signing on, ask again";
            }
            alertsPanel.StartAlerts();
            return "asked, the last answer: " + (CQWAppManager.Instance().HasDriftAlerts ? "drift" : "no drift");
        }

        internal static string ShowBillPay()
        {
            OwnedWindow("Bill Pay", new BillPayMainPanel()).Show();
            return "shown";
        }

        /// <summary>
        /// Owned, the window closes with the main window, also when it is never shown.
        /// </summary>
        private static Window OwnedWindow(string title, UIElement panel)
        {
            return new Window { Title = title, Content = panel, Owner = Application.Current.MainWindow };
        }

        /// <summary>
        /// Replaces the panel's accounts with the [TaxOptimizerAccounts] lines
        /// "qid;name;;options;balance" and its household shares with the name=value lines named
        /// as the shares, then tells the panel.
        /// </summary>
        private static void HandInvestmentAccounts()
        {
            InvestmentAccountsData data = TaxOptimizerHelper.Instance.InvestmentAccountsData;
            var houseHold = new HouseHoldData();
            foreach (PropertyInfo share in typeof(HouseHoldData).GetProperties())
            {
                double value;
                double.TryParse(QMenu.Value(share.Name), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                share.SetValue(houseHold, value);
            }
            data.HouseHoldData = houseHold;
            data.InvestmentAccountModelList.Clear();
            foreach (string[] account in QMenu.Rows("TaxOptimizerAccounts"))
            {
                data.InvestmentAccountModelList.Add(new InvestmentAccountModel
                {
                    AccountQid = uint.Parse(account[0], CultureInfo.InvariantCulture),
                    AccountName = account[1],
                    Balance = double.Parse(account[4], CultureInfo.InvariantCulture),
                    Include = account[3].Contains("included"),
                    IsTaxableAccount = account[3].Contains("taxable"),
                    HasPlaceholders = account[3].Contains("placeholders"),
                    HasOpenLots = account[3].Contains("openlots"),
                    HasCashBalance = account[3].Contains("cash"),
                    AreThereValidSecurities = account[3].Contains("securities"),
                    NewlyAdded = true
                });
            }
            data.InvestmentAccountModelList.RaiseCollectionChangedEvent();
        }
    }
}
