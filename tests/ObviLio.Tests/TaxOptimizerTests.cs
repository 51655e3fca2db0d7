/*
 * Tests cover the tax optimizer's suitability check and two input validators. SetUp writes
 * accounts and household shares into the shared TaxOptimizerHelper instance, and the check view
 * model reads them when it is constructed, so the data must be in place before it is created. In
 * these cases, Continue is enabled with at least one taxable account, no more than 5% of holdings
 * unclassified and no unclassified target, while accounts with placeholders are counted but do not
 * block. The remaining tests check account errors and the range rule for rate inputs.
 */
using Intuit.VALRENO.Features.TaxOptimizer.Models;
using Intuit.VALRENO.Features.TaxOptimizer.ViewModels;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// Every test here writes into the same singleton data, and xUnit runs the tests of one class
    /// one after another.
    /// </summary>
    public class TaxOptimizerTests
    {
        /// <summary>Puts the accounts and a household with the given unclassified shares into the shared data.</summary>
        private static void SetUp(double actualUnclassified, double targetUnclassified, params InvestmentAccountModel[] accounts)
        {
            var data = TaxOptimizerHelper.Instance.InvestmentAccountsData;
            // The singleton keeps the previous test's accounts, so the list is emptied before
            // adding new ones.
            data.InvestmentAccountModelList.Clear();
            foreach (var account in accounts)
            {
                data.InvestmentAccountModelList.Add(account);
            }
            // ActualLargeCap is the complement, so the two actual shares add up to 1; for example
            // 0.05 gives 0.95.
            data.HouseHoldData = new HouseHoldData { ActualUnclassified = actualUnclassified, ActualLargeCap = 1 - actualUnclassified, TargetUnclassified = targetUnclassified };
        }

        [Fact]
        public void SuitableAccountsAllowContinuing()
        {
            // 0.05 unclassified is exactly at the limit and still passes; the message reports it
            // as 95% classified.
            SetUp(0.05, 0, new InvestmentAccountModel { AccountName = "Brokerage", IsTaxableAccount = true },
                new InvestmentAccountModel { AccountName = "IRA" });

            var check = new TaxOptimizerSuitabilityCheckVm();

            Assert.True(check.HasTaxableInvAccount);
            Assert.True(check.HasAssetClassesForAll);
            Assert.True(check.HasTargetAllocation);
            Assert.False(check.HasPlaceHolders);
            Assert.True(check.IsContinueEnabled);
            // With a count of 1 the message uses the singular "account"; 0 and 2 use the plural.
            Assert.Equal("1 taxable investment account found.", check.HasTaxableInvAccountMessage);
            Assert.Equal("0 accounts with placeholder entries.", check.HasPlaceHoldersMessage);
            Assert.Equal("95% of your holdings have an asset class.", check.HasAssetClassesMessage);
        }

        [Fact]
        public void PlaceholdersAreCountedButDoNotBlock()
        {
            SetUp(0, 0, new InvestmentAccountModel { IsTaxableAccount = true, HasPlaceholders = true },
                new InvestmentAccountModel { IsTaxableAccount = true, HasPlaceholders = true });

            var check = new TaxOptimizerSuitabilityCheckVm();

            Assert.True(check.HasPlaceHolders);
            Assert.Equal("2 accounts with placeholder entries.", check.HasPlaceHoldersMessage);
            Assert.Equal("2 taxable investment accounts found.", check.HasTaxableInvAccountMessage);
            Assert.True(check.IsContinueEnabled);
        }

        [Fact]
        public void NoTaxableAccountBlocks()
        {
            SetUp(0, 0, new InvestmentAccountModel { AccountName = "IRA" });

            var check = new TaxOptimizerSuitabilityCheckVm();

            Assert.False(check.HasTaxableInvAccount);
            Assert.Equal("0 taxable investment accounts found.", check.HasTaxableInvAccountMessage);
            Assert.False(check.IsContinueEnabled);
        }

        [Fact]
        public void MoreThanFivePercentUnclassifiedBlocks()
        {
            // 0.06 is just past the limit, so the message reads 94% and the check blocks Continue.
            SetUp(0.06, 0, new InvestmentAccountModel { IsTaxableAccount = true });

            var check = new TaxOptimizerSuitabilityCheckVm();

            Assert.False(check.HasAssetClassesForAll);
            Assert.Equal("94% of your holdings have an asset class.", check.HasAssetClassesMessage);
            Assert.False(check.IsContinueEnabled);
        }

        [Fact]
        public void UnclassifiedTargetBlocks()
        {
            // A target of 1 for unclassified blocks Continue even though the account and
            // classification checks pass.
            SetUp(0, 1, new InvestmentAccountModel { IsTaxableAccount = true });

            var check = new TaxOptimizerSuitabilityCheckVm();

            Assert.False(check.HasTargetAllocation);
            Assert.True(check.HasTaxableInvAccount && check.HasAssetClassesForAll);
            Assert.False(check.IsContinueEnabled);
        }

        [Fact]
        public void OnlyIncludedAccountsWithoutBalanceOrSecuritiesGiveAnError()
        {
            // An included account with a balance and valid securities has no error, and an
            // excluded one is not checked even with a negative balance. An included one with no
            // balance gets an error that names it.
            var valid = new InvestmentAccountModel { AccountName = "Brokerage", Include = true, Balance = 100, AreThereValidSecurities = true };
            var excluded = new InvestmentAccountModel { AccountName = "Old", Balance = -5 };
            var empty = new InvestmentAccountModel { AccountName = "Empty", Include = true, AreThereValidSecurities = true };

            Assert.Null(valid.GetValidationErrors(false));
            Assert.Null(excluded.GetValidationErrors(false));
            var error = empty.GetValidationErrors(true);
            Assert.True(error.IsCritical);
            Assert.Contains("Empty", error.ErrorMessage);
            // The argument decides IsCritical only; with false an error is still returned, but it
            // is not critical.
            Assert.False(empty.GetValidationErrors(false).IsCritical);
        }

        /// <summary>
        /// 0 and 100 are accepted, while 101, -1, text and null are rejected; one bad field, the
        /// inflation rate included, makes the whole set invalid.
        /// </summary>
        [Theory]
        [InlineData("25", "15", "0", "100", true)]
        [InlineData("25", "15", "35", "101", false)]
        [InlineData("-1", "15", "35", "3", false)]
        [InlineData("25", "abc", "35", "3", false)]
        [InlineData("25", "15", null, "3", false)]
        public void TaxRatesMustBeNumbersFromZeroToHundred(string ordinary, string longTerm, string shortTerm, string inflation, bool valid)
        {
            var input = new UserInputModel { OridinaryIncomeTaxRate = ordinary, LongTermCapitalGainsTaxRate = longTerm, ShortTermCapitalGainsTaxRate = shortTerm, InflationRate = inflation };

            Assert.Equal(valid, input.IsTaxRatesValid());
        }
    }
}
