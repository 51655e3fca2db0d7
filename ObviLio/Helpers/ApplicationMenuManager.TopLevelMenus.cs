/*
 * Builds the top-level menu tree as MenuItemViewModel objects and holds the CanExecute predicates
 * that decide, item by item, whether an entry can run and whether it is shown. Every menu here is
 * made by BuildSubmenu, which adds the fixed children, runs the loader once at build time when
 * those give no visible entry, and hides a menu that still has none. Each predicate goes through
 * SetVisible, so an item that cannot run is also hidden. Most predicates need only _qMenu to be
 * set; the investing, mobile and Canada ones also ask it about those.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ObviLio.Extensions;
using ObviLio.Resources.Strings.Menus;
using ObviLio.ViewModels;

namespace ObviLio.Helpers
{
    public partial class ApplicationMenuManager
    {
        #region Top-level menus

        /// <summary>
        /// Exit's predicate returns true for any argument and never touches IsVisible, so Exit is
        /// never greyed out; with no loader, File is shown only if Exit already reads as visible
        /// when BuildSubmenu checks.
        /// </summary>
        private MenuItemViewModel BuildFileMenu()
        {
            return BuildSubmenu(MenuResources.FileMenuItem, null,
                new MenuItemViewModel(OnExitMenuItemExecuted, x => true) { MenuItemText = MenuResources.File_ExitMenuItem });
        }

        /// <summary>
        /// Cut, copy and paste come in a Windows key map pair and a Quicken key map pair; only one
        /// of each pair is visible.
        /// </summary>
        private MenuItemViewModel BuildEditMenu()
        {
            // Each pair shares one Executed handler, so whichever item of a pair shows runs the
            // same cut, copy or paste, and only the first item of each pair carries the Ctrl+X,
            // Ctrl+C or Ctrl+V gesture. Transaction has no fixed children, so OnLoadTxnChildren
            // runs during this build, and Transaction stays hidden unless it adds a visible entry.
            return BuildSubmenu(MenuResources.EditMenuItem, null,
                new MenuItemViewModel(OnCutExecuted, CanExecuteWindowCutMenuItem)
                {
                    MenuItemText = MenuResources.Edit_CutMenuItem, InputGestureModifier = ModifierKeys.Control, InputGestureKey = Key.X
                },
                new MenuItemViewModel(OnCutExecuted, CanExecuteGarmevoCutMenuItem) { MenuItemText = MenuResources.Edit_CutMenuItem },
                new MenuItemViewModel(OnCopyExecuted, CanExecuteWindowCopyMenuItem)
                {
                    MenuItemText = MenuResources.Edit_CopyMenuItem, InputGestureModifier = ModifierKeys.Control, InputGestureKey = Key.C
                },
                new MenuItemViewModel(OnCopyExecuted, CanExecuteGarmevoCopyMenuItem) { MenuItemText = MenuResources.Edit_CopyMenuItem },
                new MenuItemViewModel(OnPasteExecuted, CanExecuteWindowPasteMenuItem)
                {
                    MenuItemText = MenuResources.Edit_PasteMenuItem, InputGestureModifier = ModifierKeys.Control, InputGestureKey = Key.V
                },
                new MenuItemViewModel(OnPasteExecuted, CanExecuteGarmevoPasteMenuItem) { MenuItemText = MenuResources.Edit_PasteMenuItem },
                BuildSubmenu(MenuResources.Edit_TransactionMenuItem, OnLoadTxnChildren));
        }

        private MenuItemViewModel BuildViewMenu()
        {
            // With no children and no loader, hasEntry is false and View is built hidden; Tools
            // and Home below are built the same way.
            return BuildSubmenu(MenuResources.ViewMenuItem, null);
        }

        private MenuItemViewModel BuildToolsMenu()
        {
            return BuildSubmenu(MenuResources.ToolsMenuItem, null);
        }

        private MenuItemViewModel BuildHomeMenu()
        {
            return BuildSubmenu(MenuResources.HomeMenuItem, null);
        }

        /// <summary>
        /// The fixed report groups, then the saved reports; the environment reports are appended
        /// each time the menu opens.
        /// </summary>
        private MenuItemViewModel BuildReportsMenu()
        {
            // Each fixed group takes its items from its own Build helper and is checked for a
            // visible entry as it is built. Reports runs OnLoadReportsENVChildren at build time
            // only if none of its groups came out visible. Saved reports treats
            // OnLoadMemorizedReportsandGraphs the same way, based on its two fixed items.
            return BuildSubmenu(MenuResources.ReportsMenuItem, OnLoadReportsENVChildren,
                BuildSubmenu(MenuResources.Reports_InvestingMenuItem, null, BuildInvestingReportsMenu().ToArray()),
                BuildSubmenu(MenuResources.Reports_BankingMenuItem, null, BuildBankingReportsMenu().ToArray()),
                BuildSubmenu(MenuResources.Reports_GraphsMenuItem, null, BuildGraphsReportsMenu().ToArray()),
                BuildSubmenu(MenuResources.Reports_TaxMenuItem, null, BuildTaxReportMenu().ToArray()),
                BuildSubmenu(MenuResources.Reports_CreditScoreMenuItem, null, BuildCreditScoreReportMenu().ToArray()),
                BuildSubmenu(MenuResources.Reports_NetWorthAndBalancesMenuItem, null, BuildNetWorthAndBalancesReportMenu().ToArray()),
                BuildSubmenu(MenuResources.Reports_ComparisonMenuItem, null, BuildComparisonReportsMenu().ToArray()),
                BuildSubmenu(MenuResources.Reports_RentalPropertyMenuItem, null, BuildRentalPropertyReportsMenu().ToArray()),
                BuildSubmenu(MenuResources.Reports_SavedReportsMenuItem, OnLoadMemorizedReportsandGraphs,
                    new MenuItemViewModel(true, true),
                    new MenuItemViewModel(false, true) { MenuItemText = MenuResources.Reports_AddReportstoToolbar, Uid = 7494 }));
        }

        private MenuItemViewModel BuildBillsMenu()
        {
            // Add Reminder has no fixed children, so OnLoadBillsAddReminder runs now, and Bills
            // counts Add Reminder as an entry only if that load left it visible. If it did,
            // OnLoadBillsViews is skipped at build; if not, OnLoadBillsViews runs and must add an
            // entry itself for Bills to show.
            return BuildSubmenu(MenuResources.BillsMenuItem, OnLoadBillsViews,
                BuildSubmenu(MenuResources.Bills_AddReminderMenuItem, OnLoadBillsAddReminder));
        }

        private MenuItemViewModel BuildSpendingMenu()
        {
            // Spending is built in the same two levels as Bills: OnLoadSpendingAccts fills
            // Accounts first, and OnLoadSpendingViews runs only if Accounts came out hidden.
            return BuildSubmenu(MenuResources.SpendingMenuItem, OnLoadSpendingViews,
                BuildSubmenu(MenuResources.Spending_AccountsMenuItem, OnLoadSpendingAccts));
        }

        private MenuItemViewModel BuildInvestingMenu()
        {
            // Example: OnLoadInvestingAccts adds nothing visible, so Accounts is hidden, and
            // OnLoadInvestingToolsChildren adds one visible tool, so Tools is visible. Investing
            // then has an entry, OnLoadInvestingViews is not run at build and Investing is shown.
            // With both submenus hidden, OnLoadInvestingViews alone decides.
            return BuildSubmenu(MenuResources.InvestingMenuItem, OnLoadInvestingViews,
                BuildSubmenu(MenuResources.Investing_AccountsMenuItem, OnLoadInvestingAccts),
                BuildSubmenu(MenuResources.Investing_ToolsMenuItem, OnLoadInvestingToolsChildren));
        }

        private MenuItemViewModel BuildPropertyAndDebtMenu()
        {
            // Accounts is loaded first; OnLoadPropertyNDebtViews runs at build only when that
            // leaves Accounts hidden.
            return BuildSubmenu(MenuResources.PropertyAndDebtMenuItem, OnLoadPropertyNDebtViews,
                BuildSubmenu(MenuResources.PropertyAndDebt_AccountsMenuItem, OnLoadPropertyNDebtAccts));
        }

        /// <summary>
        /// The text-only tax withholding entry is the place OnLoadPlanningChildren puts the
        /// engine's estimator entries.
        /// </summary>
        private MenuItemViewModel BuildPlanningMenu()
        {
            // The withholding item has no command. If it reads as visible at build, it is an entry
            // on its own, so OnLoadPlanningChildren is skipped then and Planning is shown whatever
            // the second submenu's loader adds.
            return BuildSubmenu(MenuResources.PlanningMenuItem, OnLoadPlanningChildren,
                new MenuItemViewModel { MenuItemText = MenuResources.TaxWithholdingEstimatorMenuItem },
                BuildSubmenu(MenuResources.Planning_TurboTaxMenuItem, OnLoadTurboTaxChildren));
        }

        private MenuItemViewModel BuildPlanningMenu_CA()
        {
            // With no fixed children, OnLoadPlanningChildren runs here every time, and this
            // variant of Planning shows only if that load adds a visible entry.
            return BuildSubmenu(MenuResources.PlanningMenuItem, OnLoadPlanningChildren);
        }

        private MenuItemViewModel BuildBusinessMenu()
        {
            // Both submenus load first, and OnLoadBusinessChildren runs at build only if neither
            // of them ends up visible.
            return BuildSubmenu(MenuResources.BusinessMenuItem, OnLoadBusinessChildren,
                BuildSubmenu(MenuResources.Business_AccountsMenuItem, OnLoadBusinessAccts),
                BuildSubmenu(MenuResources.Business_BusinessServicesMenuItem, OnLoadBusinessServices));
        }

        private MenuItemViewModel BuildRentalPropertyMenu()
        {
            // OnLoadRPMAccts fills Accounts, and OnLoadRPMViews runs at build only when Accounts
            // stays hidden.
            return BuildSubmenu(MenuResources.RentalPropertyMenuItem, OnLoadRPMViews,
                BuildSubmenu(MenuResources.RentalProperty_AccountsMenuItem, OnLoadRPMAccts));
        }

        private MenuItemViewModel BuildMobileAndAlertsMenu()
        {
            // With no fixed children, OnLoadMobileAndAlertsViews always runs once here and alone
            // decides whether the menu shows.
            return BuildSubmenu(MenuResources.MobileAndAlertsMenuItem, OnLoadMobileAndAlertsViews);
        }

        private MenuItemViewModel BuildAddonServicesMenu()
        {
            // Built like Mobile and Alerts: OnLoadAddonServicesViews runs once now, and what it
            // adds sets the menu's visibility.
            return BuildSubmenu(MenuResources.AddonServicesMenuItem, OnLoadAddonServicesViews);
        }

        /// <summary>
        /// A submenu is visible, and so can open and run its loader, only when one of its children
        /// is a shown entry other than a separator; one without such a child is loaded once here,
        /// and hidden if it still has none.
        /// </summary>
        private MenuItemViewModel BuildSubmenu(string text, Action<MenuItemViewModel> loader, params MenuItemViewModel[] children)
        {
            // SubMenuClosed is attached to every submenu this method makes, while the loader may
            // be null for menus that hold only fixed items.
            var submenu = new MenuItemViewModel
            {
                MenuItemText = text,
                MenuLoadedDelegate = loader,
                SubmenuClosedDelegate = SubMenuClosed
            };
            // The lambda reads Children afresh on each call, so its second use sees what the
            // loader added. Separators never count, so a menu holding only separators is hidden.
            Func<bool> hasEntry = () => submenu.Children.Any(child => child.IsVisible && !child.IsSeparator);
            submenu.Children.AddRange(children);
            // A null loader skips the load, and a menu whose fixed children already give an entry
            // is not loaded here.
            if (!hasEntry() && loader != null)
            {
                loader(submenu);
            }
            // Visibility is set after any load. Example: a loader that adds one separator and one
            // hidden item leaves hasEntry false, so the submenu is hidden.
            submenu.IsVisible = hasEntry();
            return submenu;
        }

        #endregion

        #region CanExecutes

        /// <summary>
        /// SetVisible writes IsVisible and returns what it reads back, so the item is hidden
        /// exactly when its predicate reports that it cannot run.
        /// </summary>
        private bool SetVisible(MenuItemViewModel obj, bool isVisible)
        {
            obj.IsVisible = isVisible;
            return obj.IsVisible;
        }

        private bool CanExecuteHelpGettingStartedGuideMenuItem(MenuItemViewModel obj)
        {
            // While _qMenu is null, this item, like most below, is both disabled and hidden.
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteHelpQuickenMobileInroTour(MenuItemViewModel obj)
        {
            // This item needs _qMenu and its mobile flag; the && keeps IsMobileEnabled from being
            // called on a null _qMenu.
            return SetVisible(obj, _qMenu != null && _qMenu.IsMobileEnabled());
        }

        private bool CanExecuteHelpResetGuidanceMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteQuickenLiveCommunityMenuItemSeparator(MenuItemViewModel obj)
        {
            // This separator uses the same single _qMenu check as the live community item, so the
            // two show and hide together.
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteQuickenLiveCommunityMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteCanadaMenuItemSeparator(MenuItemViewModel obj)
        {
            // Shown only when _qMenu is set and Country_CA returns true.
            return SetVisible(obj, _qMenu != null && _qMenu.Country_CA());
        }

        private bool CanExecuteSanitizeDataFileMenuItemSeparator(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteSanitizeDataFileMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteHelpPrivacyPreferencesMenuItemSeparator(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteHelpPrivacyPreferencesMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteHelpLogFilesMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteMoreBusinessProductsMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteDownloadLatestVersionMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteRegisterQuickenMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteRegisterQuickenMenuItemSeparator(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteUnlockOnlineServicesMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteWhichQuickenIsBestForYouMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteAddRetirementAndOtherPlanningToolsMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteAddInvestingAndTaxToolsMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteAddBusinessToolsMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteAddRentalPropertyMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteUpgradeToQuickenHomeNBusinessMenuItemSeparator(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteUpgradeToQuickenHomeNBusinessMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteTipsNTutorialsMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteInvestingReportsCapitalGainsMenuItem(MenuItemViewModel obj)
        {
            // This investing report entry and the next four need both _qMenu and InvestingEnabled.
            return SetVisible(obj, _qMenu != null && _qMenu.InvestingEnabled());
        }

        private bool CanExecuteInvestingReportsInvestingActivityMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null && _qMenu.InvestingEnabled());
        }

        private bool CanExecuteInvestingReportsInvestmentIncomeMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null && _qMenu.InvestingEnabled());
        }

        private bool CanExecuteInvestingReportsInvestmentPerformanceMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null && _qMenu.InvestingEnabled());
        }

        private bool CanExecuteInvestingReportsPortfolioValueNCostBasisMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null && _qMenu.InvestingEnabled());
        }

        private bool CanExecuteBankingReportsCashFlowByTagMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteGraphReportCurrentBudgetMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteGraphReportHistoricalBudgetMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteGraphReportInvestmentSeperatorMenuItem(MenuItemViewModel obj)
        {
            // This separator uses the same investing check as the four investment graph entries,
            // so it shows and hides with them.
            return SetVisible(obj, _qMenu != null && _qMenu.InvestingEnabled());
        }

        private bool CanExecuteGraphReportInvestmentAssetAllocationMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null && _qMenu.InvestingEnabled());
        }

        private bool CanExecuteGraphReportInvestmentPerformanceMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null && _qMenu.InvestingEnabled());
        }

        private bool CanExecuteGraphReportPortfolioValueMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null && _qMenu.InvestingEnabled());
        }

        private bool CanExecuteGraphReportPortfolioValueNCostBasisMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null && _qMenu.InvestingEnabled());
        }

        private bool CanExecuteGraphReportNetWorthMenuItem(MenuItemViewModel obj)
        {
            // The net worth graph needs only _qMenu, so it stays visible when investing is off.
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteTaxReportCapitalGainsMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteTaxReportScheduleAItemizedDeductionsMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteTaxReportScheduleBInterestNDividendsMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteTaxReportScheduleDCapitalGainsNLossesMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteCreditScoreMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteCreditMonitoringAlertMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteComparisonReportsProfitNLossComparisonMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteRentalPropertyReportsScheduleESupplementalIncomeNLossMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteRentalPropertyReportsTaxScheduleMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteItemizedDeductionEstimatorMenuItem(MenuItemViewModel obj)
        {
            return SetVisible(obj, _qMenu != null);
        }

        private bool CanExecuteTaxWithHoldingEstimatorMenuItem(MenuItemViewModel obj)
        {
            // Same check as the itemized estimator, so while _qMenu is null both estimator entries
            // are hidden.
            return SetVisible(obj, _qMenu != null);
        }

        #endregion
    }
}
