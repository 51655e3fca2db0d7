/*
 * Tests how the start-up helper reads command-line switches, and how configuring the container
 * connects the engine's bill pay data to the bill pay helper. Parse builds a new AppLoadHelper for
 * each case, and a switch may start with a dash or a slash in either case. ConfigureContainer
 * subscribes the helper to the engine's data-changed event and also hands over data the engine
 * already holds. Both objects are singletons, so each test removes that subscription afterwards.
 */
using System.Collections.Generic;
using Intuit.VALRENO.BillPay.Helper;
using Intuit.VALRENO.BillPay.Models;
using Newtonsoft.Json;
using ObviLio.Config;
using ObviLio.Helpers;
using QuickenInteropNS;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// The start switches as Program.Main hands the command line to AppLoadHelper, and what the
    /// start joins.
    /// </summary>
    public class ShellTests
    {
        private static AppLoadHelper Parse(params string[] args)
        {
            var helper = new AppLoadHelper();
            helper.ParseCommandLineArguments(args);
            return helper;
        }

        [Fact]
        public void PlainStartShowsSplashAndWindow()
        {
            var helper = Parse();

            Assert.True(helper.ShouldShowSplashScreen());
            Assert.True(helper.ShouldShowMainWindow());
            Assert.False(helper.IsPathRunning());
        }

        [Theory]
        [InlineData("-s", false, true, false)]
        [InlineData("/S", false, true, false)]
        [InlineData("-b", false, false, false)]
        [InlineData("/k", false, false, true)]
        [InlineData("-x", true, true, false)]
        [InlineData("/z", false, true, false)]
        [InlineData("-x /b", false, false, false)]
        [InlineData("s x", false, true, false)]
        [InlineData("-foo C:\\Data\\Home.qdf", true, true, false)]
        public void SwitchesDecideSplashWindowAndUpdate(string commandLine, bool splash, bool window, bool update)
        {
            // Traced rows: -s and /z hide only the splash, -b hides both, /k hides both and
            // reports a path run, and a lone -x changes nothing. Words without a prefix, an
            // unknown switch and a file path leave the defaults, and in "-x /b" the /b still hides
            // both.
            var helper = Parse(commandLine.Split(' '));

            Assert.Equal(splash, helper.ShouldShowSplashScreen());
            Assert.Equal(window, helper.ShouldShowMainWindow());
            Assert.Equal(update, helper.IsPathRunning());
        }

        [Fact]
        public void ParsingAgainKeepsEarlierSwitches()
        {
            var helper = Parse("-b");
            // A second parse adds to the first rather than resetting it, so the window that -b hid
            // stays hidden.
            helper.ParseCommandLineArguments(new[] { "-x" });

            Assert.False(helper.ShouldShowMainWindow());
        }

        [Fact]
        public void StartHandsTheEnginesBillDataToBillPay()
        {
            ContainerConfig.ConfigureContainer();
            CQWAppManager engine = CQWAppManager.Instance();
            try
            {
                // Storing a biller raises the change event, which reaches the helper right away;
                // the returned Qid is the key in the helper's Billers.
                uint billerQid = engine.StoreBillersInformation(JsonConvert.SerializeObject(new BillerDetails { BillerId = "BLR-1", DisplayName = "Water" }));

                Assert.Equal("Water", BillPayHelper.Instance.Billers[billerQid].DisplayName);
            }
            finally
            {
                engine.BillPayDataChanged -= BillPayHelper.Instance.ParseBillPayData;
            }
        }

        [Fact]
        public void StartHandsBillPayTheBillDataTheEngineHoldsAlready()
        {
            CQWAppManager engine = CQWAppManager.Instance();
            engine.BillPayAccounts.Add(new Dictionary<string, object> { { "Qid", 71 }, { "AccountName", "Checking" } });
            uint billerQid = engine.StoreBillersInformation(JsonConvert.SerializeObject(new BillerDetails { BillerId = "BLR-2", DisplayName = "Gas" }));
            engine.StoreReminderInformation(JsonConvert.SerializeObject(new Reminders { PayeeName = "Gas bill", BillerQid = billerQid }));

            // Data stored before configuring is read during configuration: billers by the returned
            // Qid, accounts by their Qid of 71, and the reminder.
            ContainerConfig.ConfigureContainer();
            // The subscription is removed straight away, so later tests do not feed this helper.
            engine.BillPayDataChanged -= BillPayHelper.Instance.ParseBillPayData;

            Assert.Equal("Gas", BillPayHelper.Instance.Billers[billerQid].DisplayName);
            Assert.Contains(BillPayHelper.Instance.Reminders, reminder => reminder.PayeeName == "Gas bill");
            Assert.Equal("Checking", BillPayHelper.Instance.Accounts[71].AccountName);
        }
    }
}
