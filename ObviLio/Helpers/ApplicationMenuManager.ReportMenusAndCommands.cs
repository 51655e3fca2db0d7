/*
 * Builds the report submenus of the application menu as lists of MenuItemViewModel, and supplies
 * the execute and can-execute handlers those items point to. Each Build method returns a new list
 * in a fixed order. Entries that take OnMenuItemExecuted also take a predicate, while the rest use
 * the two-boolean constructor and get no handler here. Executed items mostly pass control to their
 * own HandleMenuUid, so the Uid set on each item is what tells them apart. The predicates read the
 * shared _qMenu field. Many set IsVisible as a side effect and return true, and a null _qMenu
 * makes each one hide, disable or uncheck its item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Intuit.Dalvevik.Quicken.Interface.App;
using InsideQuicken;
using QInformationSender;
using Intuit.Dalvevik.Map.Helpers;
using QuickenInteropNS;
using ObviLio.ViewModels;
using MenuItem = Intuit.Dalvevik.Quicken.Interface.App.MenuItem;
using Menus = ObviLio.Resources.Strings.Menus;
using MessageBox = System.Windows.MessageBox;
using ObviLio.Resources.Strings.Menus;


namespace ObviLio.Helpers
{
    public partial class ApplicationMenuManager
    {
        /// <summary>
        /// Five investing entries get OnMenuItemExecuted and their own predicate. The four built
        /// with (false, true) get no handler in this method. CapitalGainsMenuItem text also appears
        /// in BuildTaxReportMenu, but with Uid 7431 instead of 7423 here, so items that share text
        /// are told apart only by Uid.
        /// </summary>
        private List<MenuItemViewModel> BuildInvestingReportsMenu()
        {
            // The List constructor copies the array in order, so the order of entries written here
            // is the order of the returned list. Moving a line changes where that item sits.
            var investingReportsMenuItemViewModels = new List<MenuItemViewModel>(new[]
                                                                                   {
                                                                                       new MenuItemViewModel(OnMenuItemExecuted                                                               , CanExecuteInvestingReportsCapitalGainsMenuItem)                       {Uid = 7423                                                          , MenuItemText = Menus.MenuResources.CapitalGainsMenuItem                                },
                                                                                       new MenuItemViewModel(OnMenuItemExecuted                                                               , CanExecuteInvestingReportsInvestingActivityMenuItem)                  {Uid = 7425                                                          , MenuItemText = Menus.MenuResources.InvestingActivityMenuItem                           },
                                                                                       new MenuItemViewModel(false                                 , true)                                         {Uid = 7475                                                          , MenuItemText = Menus.MenuResources.InvestmentAssetAllocationMenuItem                   },
                                                                                       new MenuItemViewModel(OnMenuItemExecuted                                                               , CanExecuteInvestingReportsInvestmentIncomeMenuItem)                   {Uid = 7422                                                          , MenuItemText = Menus.MenuResources.InvestmentIncomeMenuItem                            },
                                                                                       new MenuItemViewModel(OnMenuItemExecuted                                                               , CanExecuteInvestingReportsInvestmentPerformanceMenuItem)              {Uid = 7421                                                          , MenuItemText = Menus.MenuResources.InvestmentPerformanceMenuItem                       },
                                                                                       new MenuItemViewModel(false                                 , true)                                         {Uid = 7424                                                          , MenuItemText = Menus.MenuResources.InvestmentTransactionsMenuItem                      },
                                                                                       new MenuItemViewModel(false                                 , true)                                         {Uid = 7426                                                          , MenuItemText = Menus.MenuResources.MaturityDatesForBondsNCDsMenuItem                   },
                                                                                       new MenuItemViewModel(false                                 , true)                                         {Uid = 7420                                                          , MenuItemText = Menus.MenuResources.PortfolioValueMenuItem                              },
                                                                                       new MenuItemViewModel(OnMenuItemExecuted                                                               , CanExecuteInvestingReportsPortfolioValueNCostBasisMenuItem)           {Uid = 7476                                                          , MenuItemText = Menus.MenuResources.PortfolioValueNCostBasisMenuItem                    },
                                                                                   }
                                                                                   );
            // Each call allocates new view models, so two calls never share item instances or
            // their IsVisible state.
            return investingReportsMenuItemViewModels;
        }

        /// <summary>
        /// Six banking entries, of which only CashFlowByTag and Reconciliation are wired to a
        /// handler. Reconciliation uses CanExecuteReconciliationReportMenuItem, defined below. That
        /// predicate returns false when _qMenu is null or AnyAccountExist is false, so with no
        /// accounts the item is disabled.
        /// </summary>
        private List<MenuItemViewModel> BuildBankingReportsMenu()
        {
            // The order in this array is the list order. Uids here are not in sequence: for
            // example 7403 is followed by 7414 and then 7407.
            var bankingReportsMenuItemViewModels = new List<MenuItemViewModel>(new[]
                                                                                   {
                                                                                       new MenuItemViewModel(false                                 , true)                                         {Uid = 7403                                                          , MenuItemText = Menus.MenuResources.BankingSummaryMenuItem                              },
                                                                                       new MenuItemViewModel(false                                 , true)                                         {Uid = 7414                                                          , MenuItemText = Menus.MenuResources.CashFlowMenuItem                                    },
                                                                                       new MenuItemViewModel(OnMenuItemExecuted                                                               , CanExecuteBankingReportsCashFlowByTagMenuItem)                        {Uid = 7407                                                          , MenuItemText = Menus.MenuResources.CashFlowByTagMenuItem                               },
                                                                                       new MenuItemViewModel(false                                 , true)                                         {Uid = 7402                                                          , MenuItemText = Menus.MenuResources.MissingChecksMenuItem                               },
                                                                                       new MenuItemViewModel(OnMenuItemExecuted                                                               , CanExecuteReconciliationReportMenuItem)                               {Uid = 7496                                                          , MenuItemText = Menus.MenuResources.ReconciliationMenuItem                              },
                                                                                       new MenuItemViewModel(false                                 , true)                                         {Uid = 7401                                                          , MenuItemText = Menus.MenuResources.TransactionMenuItem                                 }
                                                                                   }
                                                                                   );
            return bankingReportsMenuItemViewModels;
        }

        /// <summary>
        /// Graph entries mix handler-less (false, true) items with handled ones. Two entries carry
        /// no Uid or MenuItemText: the four-argument one built with
        /// CanExecuteGraphReportInvestmentSeperatorMenuItem and the (true, true) one, which is the
        /// only entry in this file whose first argument is true. PortfolioValueMenuItem is Uid 7483
        /// here but 7420 in the investing menu. AccountBalancesMenuItem is 7477 here but 7400 in
        /// BuildNetWorthAndBalancesReportMenu.
        /// </summary>
        private List<MenuItemViewModel> BuildGraphsReportsMenu()
        {
            // Keep the two text-less entries at their positions. The items after each one follow
            // it in list order, so moving them regroups their neighbours.
            var graphsReportsMenuItemViewModels = new List<MenuItemViewModel>(new[]
                                                                                  {
                                                                                      new MenuItemViewModel(false                                  , true)                                        {Uid = 7484                                                          , MenuItemText = Menus.MenuResources.SpendingByCategoryMenuItem                                       },
                                                                                      new MenuItemViewModel(false                                  , true)                                        {Uid = 7485                                                          , MenuItemText = Menus.MenuResources.SpendingByPayeeMenuItem                                          },
                                                                                      new MenuItemViewModel(false                                  , true)                                        {Uid = 7486                                                          , MenuItemText = Menus.MenuResources.CurrentVsAverageSpendingByCategoryMenuItem                       },
                                                                                      new MenuItemViewModel(false                                  , true)                                        {Uid = 7487                                                          , MenuItemText = Menus.MenuResources.CurrentVsAverageSpendingByPayeeMenuItem                          },
                                                                                      new MenuItemViewModel(false                                  , true)                                        {Uid = 7488                                                          , MenuItemText = Menus.MenuResources.IncomeNExpenseByCategoryMenuItem                                 },
                                                                                      new MenuItemViewModel(false                                  , true)                                        {Uid = 7489                                                          , MenuItemText = Menus.MenuResources.IncomeNExpenseByPayeeMenuItem                                    },
                                                                                      new MenuItemViewModel(OnMenuItemExecuted                                                                , CanExecuteGraphReportCurrentBudgetMenuItem)                          {Uid = 7490                                                          , MenuItemText = Menus.MenuResources.CurrentBudgetMenuItem                                          },
                                                                                      new MenuItemViewModel(OnMenuItemExecuted                                                                , CanExecuteGraphReportHistoricalBudgetMenuItem)                       {Uid = 7491                                                          , MenuItemText = Menus.MenuResources.HistoricalBudgetMenuItem                                         },
                                                                                      new MenuItemViewModel(OnMenuItemExecuted                                                                , CanExecuteGraphReportInvestmentSeperatorMenuItem, true, true)                                                                                                                                                 ,
                                                                                      new MenuItemViewModel(OnMenuItemExecuted                                                                , CanExecuteGraphReportInvestmentAssetAllocationMenuItem)              {Uid = 7480                                                          , MenuItemText = Menus.MenuResources.InvestmentAssetAllocationMenuItem                                },
                                                                                      new MenuItemViewModel(OnMenuItemExecuted                                                                , CanExecuteGraphReportInvestmentPerformanceMenuItem)                  {Uid = 7482                                                          , MenuItemText = Menus.MenuResources.InvestmentPerformanceMenuItem                                    },
                                                                                      new MenuItemViewModel(OnMenuItemExecuted                                                                , CanExecuteGraphReportPortfolioValueMenuItem)                         {Uid = 7483                                                          , MenuItemText = Menus.MenuResources.PortfolioValueMenuItem                                           },
                                                                                      new MenuItemViewModel(OnMenuItemExecuted                                                                , CanExecuteGraphReportPortfolioValueNCostBasisMenuItem)               {Uid = 7481                                                          , MenuItemText = Menus.MenuResources.PortfolioValueNCostBasisMenuItem                                 },
                                                                                      new MenuItemViewModel(true                                   , true)                                                                                                                                                                                    ,
                                                                                      new MenuItemViewModel(false                                  , true)                                        {Uid = 7477                                                          , MenuItemText = Menus.MenuResources.AccountBalancesMenuItem                                          },
                                                                                      new MenuItemViewModel(OnMenuItemExecuted                                                                , CanExecuteGraphReportNetWorthMenuItem)                               {Uid = 7478                                                          , MenuItemText = Menus.MenuResources.NetWorthMenuItem                                                 }
                                                                                  }
                                                                                  );
            // The caller receives a new list. Adding to it or removing from it does not affect
            // later calls.
            return graphsReportsMenuItemViewModels;
        }

        /// <summary>
        /// Tax entries: the four schedule and capital-gains items have handlers, and
        /// Reports_TaxSchedule and Reports_TaxSummary use (false, true).
        /// Reports_TaxScheduleMenuItem is a different resource key from TaxScheduleMenuItem in the
        /// rental property menu.
        /// </summary>
        private List<MenuItemViewModel> BuildTaxReportMenu()
        {
            var taxReportMenuItemViewModels = new List<MenuItemViewModel>(new[]
                                                                              {
                                                                                  new MenuItemViewModel(OnMenuItemExecuted             , CanExecuteTaxReportCapitalGainsMenuItem)              { Uid = 7431                                      , MenuItemText = Menus.MenuResources.CapitalGainsMenuItem                },
                                                                                  new MenuItemViewModel(OnMenuItemExecuted             , CanExecuteTaxReportScheduleAItemizedDeductionsMenuItem) { Uid = 7433                                      , MenuItemText = Menus.MenuResources.ScheduleAItemizedDeductionsMenuItem },
                                                                                  new MenuItemViewModel(OnMenuItemExecuted             , CanExecuteTaxReportScheduleBInterestNDividendsMenuItem) { Uid = 7434                                      , MenuItemText = Menus.MenuResources.ScheduleBInterestNDividendsMenuItem},
                                                                                  new MenuItemViewModel(OnMenuItemExecuted             , CanExecuteTaxReportScheduleDCapitalGainsNLossesMenuItem) { Uid = 7435                                      , MenuItemText = Menus.MenuResources.ScheduleDCapitalGainsNLossesMenuItem },
                                                                                  new MenuItemViewModel(false                          , true)                                                 { Uid = 7432                                      , MenuItemText = Menus.MenuResources.Reports_TaxScheduleMenuItem         },
                                                                                  new MenuItemViewModel(false                          , true)                                                 { Uid = 7430                                      , MenuItemText = Menus.MenuResources.Reports_TaxSummaryMenuItem          }
                                                                              }
                                                                              );
            return taxReportMenuItemViewModels;
        }

        /// <summary>
        /// Both credit score entries are wired to OnMenuItemExecuted, each with its own predicate,
        /// with Uids 7788 and 7789.
        /// </summary>
        private List<MenuItemViewModel> BuildCreditScoreReportMenu()
        {
            var CreditScoreReportMenuItemViewModels = new List<MenuItemViewModel>(new[]
                                                                                      {
                                                                                          new MenuItemViewModel(OnMenuItemExecuted             , CanExecuteCreditScoreMenuItem)                { Uid = 7788, MenuItemText = Menus.MenuResources.CreditScoreReportMenuItem          },
                                                                                          new MenuItemViewModel(OnMenuItemExecuted             , CanExecuteCreditMonitoringAlertMenuItem)      { Uid = 7789, MenuItemText = Menus.MenuResources.CreditMonitoringAlertMenuItem      }
                                                                                      }
                                                                                      );
            return CreditScoreReportMenuItemViewModels;
        }

        /// <summary>
        /// The two entries are handler-less. MenuResources is written without the Menus alias, but
        /// the using directive for ObviLio.Resources.Strings.Menus makes it the same class the
        /// other builders reach through Menus.MenuResources.
        /// </summary>
        private List<MenuItemViewModel> BuildNetWorthAndBalancesReportMenu()
        {
            var netWorthAndBalancesReportMenuItemViewModels = new List<MenuItemViewModel>(new[]
                                                                                              {
                                                                                                  new MenuItemViewModel(false, true) { Uid = 7400, MenuItemText = MenuResources.AccountBalancesMenuItem},
                                                                                                  new MenuItemViewModel(false, true) { Uid = 7410, MenuItemText = MenuResources.NetWorthMenuItem}
                                                                                              }
                                                                                              );
            return netWorthAndBalancesReportMenuItemViewModels;
        }

        /// <summary>
        /// Of six comparison entries, only ProfitNLossComparison has a handler and predicate. The
        /// other five use (false, true). Uids 7399 and 7398 differ from the graph menu's 7486 and
        /// 7487, although the text keys are the same.
        /// </summary>
        private List<MenuItemViewModel> BuildComparisonReportsMenu()
        {
            var comparisonReportsMenuItemViewModels = new List<MenuItemViewModel>(new[]
                                                                                      {
                                                                                          new MenuItemViewModel(false                                   , true)                       {Uid = 7399                                                          , MenuItemText = Menus.MenuResources.CurrentVsAverageSpendingByCategoryMenuItem},
                                                                                          new MenuItemViewModel(false                                   , true)                       {Uid = 7398                                                          , MenuItemText = Menus.MenuResources.CurrentVsAverageSpendingByPayeeMenuItem   },
                                                                                          new MenuItemViewModel(false                                   , true)                       {Uid = 7415                                                          , MenuItemText = Menus.MenuResources.Reports_CashFlowComparisonMenuItem        },
                                                                                          new MenuItemViewModel(false                                   , true)                       {Uid = 7404                                                          , MenuItemText = Menus.MenuResources.IncomeNExpenseComparisonByCategoryMenuItem},
                                                                                          new MenuItemViewModel(false                                   , true)                       {Uid = 7396                                                          , MenuItemText = Menus.MenuResources.IncomeNExpenseComparisonByPayeeMenuItem   },
                                                                                          new MenuItemViewModel(OnMenuItemExecuted                      , CanExecuteComparisonReportsProfitNLossComparisonMenuItem) { Uid = 7441                                          , MenuItemText = Menus.MenuResources.ProfitNLossComparisonMenuItem             }
                                                                                      }
                                                                                      );
            return comparisonReportsMenuItemViewModels;
        }

        /// <summary>
        /// Two of four rental property entries are handled. Reports_CashFlowMenuItem and
        /// CashFlowComparisonMenuItem here are different keys from CashFlowMenuItem in banking and
        /// Reports_CashFlowComparisonMenuItem in comparisons.
        /// </summary>
        private List<MenuItemViewModel> BuildRentalPropertyReportsMenu()
        {
            var rentalPropertyReportsMenuItemViewModels = new List<MenuItemViewModel>(new[]
                                                                                          {
                                                                                              new MenuItemViewModel(false                               , true)                                        {Uid = 7439                                               , MenuItemText = Menus.MenuResources.Reports_CashFlowMenuItem                  },
                                                                                              new MenuItemViewModel(false                               , true)                                        {Uid = 7437                                               , MenuItemText = Menus.MenuResources.CashFlowComparisonMenuItem                },
                                                                                              new MenuItemViewModel(OnMenuItemExecuted                  , CanExecuteRentalPropertyReportsScheduleESupplementalIncomeNLossMenuItem) { Uid = 7438                                   , MenuItemText = Menus.MenuResources.ScheduleESupplementalIncomeNLossMenuItem},
                                                                                              new MenuItemViewModel(OnMenuItemExecuted                  , CanExecuteRentalPropertyReportsTaxScheduleMenuItem) {Uid = 7436                                                  , MenuItemText = Menus.MenuResources.TaxScheduleMenuItem                     }
                                                                                          }
                                                                                          );
            return rentalPropertyReportsMenuItemViewModels;
        }

        /// <summary>
        /// Maps the direct Children of a MenuItem into view models, copying Text to MenuItemText
        /// and MenuId to Uid. Only one level is read, so any children of those children are not
        /// turned into view models. Example: three children yield three view models in the same
        /// order. Children null yields an empty list, not null, so callers can iterate the result
        /// without a check.
        /// </summary>
        private List<MenuItemViewModel> BuildSubMenu(MenuItem item)
        {       
            var viewModels = new List<MenuItemViewModel>();
            if (item.Children != null)
            {
               // Every child uses the two-boolean constructor, so nothing built here gets
               // OnMenuItemExecuted or a predicate from this method.
               viewModels.AddRange(item.Children.Select(subItem => new MenuItemViewModel(false, true) { MenuItemText = subItem.Text, Uid = subItem.MenuId}));
            }
            return viewModels;
        }

        #region ActualCommands

        /// <summary>
        /// The shared handler for every report item wired above. It keeps no per-item logic and
        /// hands control to the clicked item's HandleMenuUid, so the Uid set on each entry is what
        /// makes their behaviour differ.
        /// </summary>
        private void OnMenuItemExecuted(MenuItemViewModel obj)
        {
            obj.HandleMenuUid();
        }

        /// <summary>
        /// Shift changes what the Help log files item does. Keyboard.IsKeyDown reads the key state
        /// when the command runs, and either Shift key counts. With Shift held, the upload dialog
        /// opens unless FullScreenIAMInDisplay is set. Without Shift, the item follows the normal
        /// HandleMenuUid path like the report items.
        /// </summary>
        private void OnHelpLogFilesItemExecuted(MenuItemViewModel obj)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // Checked before opening the dialog. The return below means the upload window is
                // never created in this state.
                if (InputGestureViewModelBase.FullScreenIAMInDisplay)
                {
                    // MessageBox.Show blocks until the user dismisses it, then the method returns
                    // without uploading.
                    MessageBox.Show("Log files can be sent only when signed-in with Intuit ID");
                    return;
                }

                OnAgentUploadExecuted();
            }
            else
            {
                // This branch is the one taken on a plain click or keyboard activation without
                // Shift.
                obj.HandleMenuUid();
            }
        }

        /// <summary>
        /// Brackets a modal dialog with two DimWindow calls on the same handle: false before
        /// opening and true after.
        /// </summary>
        private void OnAgentUploadExecuted()
        {
            // Must run before ShowDialog. ShowDialog blocks, so anything placed after it would
            // only run once the dialog had closed.
            CQWAppManager.Instance().DimWindow(InputGestureViewModelBase.ManagedWindowHandle, false);
            // Making the main window the Owner keeps the dialog above the main window and ties its
            // minimizing and closing to that window.
            Window agentUploadWindow = new AgentUploadWindow { Owner = Application.Current.MainWindow };
            agentUploadWindow.ShowDialog();
            // Reached only after ShowDialog returns, that is, once the dialog has closed.
            CQWAppManager.Instance().DimWindow(InputGestureViewModelBase.ManagedWindowHandle, true);
        }

        /// <summary>
        /// The parameter is unused. Closing the main window goes through its normal Closing and
        /// Closed events, so handlers there still run and a Closing handler can cancel the close.
        /// </summary>
        private void OnExitMenuItemExecuted(MenuItemViewModel obj)
        {
            Application.Current.MainWindow.Close();
        }
        #endregion

        #region CanExecutes
        
        /// <summary>
        /// Visibility and enablement both come from EnableFind, so whenever Find is visible it is
        /// also enabled. The check is made twice rather than stored.
        /// </summary>
        private bool CanExecuteFindMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && _qMenu.EnableFind();
            return _qMenu != null && _qMenu.EnableFind();
        }
        
        /// <summary>
        /// Visible on EnableFind but enabled on EnableFindNext. Find Next can therefore show up
        /// greyed out, for example when EnableFind is true and EnableFindNext is false.
        /// </summary>
        private bool CanExecuteFindNextMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && _qMenu.EnableFind();
            return _qMenu != null && _qMenu.EnableFindNext();
        }

        /// <summary>
        /// The Window/Garmevo pairs below are split by IsKeyMapState1. Exactly one of each pair is
        /// visible while _qMenu is set, and the two are hidden together when it is null.
        /// </summary>
        private bool CanExecuteWindowCategoryListMenuItem(MenuItemViewModel obj)
        {
            // Always enabled. Only the key map state decides whether this item is shown.
            obj.IsVisible = _qMenu != null && _qMenu.IsKeyMapState1();
            return true;
        }
        
        private bool CanExecuteGarmevoCategoryListMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && !_qMenu.IsKeyMapState1();
            return true;
        }

        /// <summary>
        /// The Tag list, Schedule updates and Address book predicates all share the same
        /// BasicVersion condition, so changing it means editing each one.
        /// </summary>
        private bool CanExecuteTagListMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && _qMenu.BasicVersion();
            return true;
        }
        
        private bool CanExecuteSecurityListMenuItem(MenuItemViewModel obj)
        {
            // Needs both BasicVersion and InvestingEnabled. If either is false, the item is
            // hidden.
            obj.IsVisible = _qMenu != null && _qMenu.BasicVersion() && _qMenu.InvestingEnabled();
            return true;
        }

        /// <summary>
        /// Leaves visibility untouched and only disables the item. It is disabled when no _qMenu
        /// exists or the current account is an investing account.
        /// </summary>
        private bool CanExecuteRecategorizeMenuItem(MenuItemViewModel obj)
        {
            return _qMenu != null && !_qMenu.IsInvestingAcct();
        }

        private bool CanExecuteStepUpdateMenuItem(MenuItemViewModel obj)
        {
            // StepUpdate and OneStepUpdate share the IsConnected condition, so both appear and
            // disappear together.
            obj.IsVisible = _qMenu != null && _qMenu.IsConnected();
            return true;
        }
        
        private bool CanExecuteOneStepUpdateMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && _qMenu.IsConnected();
            return true;
        }

        private bool CanExecuteScheduleUpdatesMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && _qMenu.BasicVersion();
            return true;
        }

        private bool CanExecuteCurrencyListMenuItem(MenuItemViewModel obj)
        {
            // Shown only when multi-currency is enabled, and always enabled once shown.
            obj.IsVisible = _qMenu != null && _qMenu.IsMultiCurrencyEnabled();
            return true;
        }

        private bool CanExecuteRenamingRulesMenuItem(MenuItemViewModel obj)
        {
            // Shown when IsOnlineAcctsExits reports online accounts. The name is used here exactly
            // as declared.
            obj.IsVisible = _qMenu != null && _qMenu.IsOnlineAcctsExits();
            return true;
        }

        private bool CanExecuteWriteNPrintChequesMenuItem(MenuItemViewModel obj)
        {
            // Visibility is not touched. The item stays shown but is disabled unless the current
            // account is a checking account.
            return _qMenu != null && _qMenu.IsCheckingAcct();
        }

        private bool CanExecuteReconcileAccountMenuItem(MenuItemViewModel obj)
        {
            // Same condition as CanExecuteReconciliationReportMenuItem, so Reconcile account and
            // the Reconciliation report become enabled together.
            return _qMenu != null && _qMenu.AnyAccountExist();
        }

        private bool CanExecuteOnlinePayeeListMenuItem(MenuItemViewModel obj)
        {
            // Visibility and enablement use different checks. The item is visible on IsBillPay or
            // Country_UK, and enabled on IsElectronicPayEnabled. Example: a UK setup with
            // electronic pay off shows the item greyed out.
            obj.IsVisible = _qMenu != null && (_qMenu.IsBillPay() || _qMenu.Country_UK());
            return _qMenu != null && _qMenu.IsElectronicPayEnabled();
        }

        private bool CanExecuteAddressBookMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && _qMenu.BasicVersion();
            return true;
        }

        private bool CanExecutePasswordVaultMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && _qMenu.IsConnected();
            return true;
        }

        private bool CanExecuteOrderChequesNSuppliesMenuItem(MenuItemViewModel obj)
        {
            // Order cheques and File taxes share Country_CA and BasicVersion, so they show and
            // hide together.
            obj.IsVisible = _qMenu != null && _qMenu.Country_CA() && _qMenu.BasicVersion();
            return true;
        }

        private bool CanExecuteGarmevoBillPayMenuItem(MenuItemViewModel obj)
        {
            // Needs both Country_US and IsConnected. A US setup that is not connected hides the
            // item.
            obj.IsVisible = _qMenu != null && _qMenu.Country_US() && _qMenu.IsConnected();
            return true;
        }

        private bool CanExecuteOnlinePortfolioMenuItem(MenuItemViewModel obj)
        {
            // Visible only for Country_US. Unlike Garmevo bill pay, it does not depend on the
            // connection.
            obj.IsVisible = _qMenu != null && _qMenu.Country_US();
            return true;
        }

        private bool CanExecuteFileTaxesOnlineWithTurboTaxMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && _qMenu.Country_CA() && _qMenu.BasicVersion();
            return true;
        }

        private bool CanExecuteUsageTrackingMenuItem(MenuItemViewModel obj)
        {
            // Follows IsTrackingUsageEnabled and is always enabled when shown.
            obj.IsVisible = _qMenu != null && _qMenu.IsTrackingUsageEnabled();
            return true;
        }

        private bool CanExecuteWindowFindReplaceMenuItem(MenuItemViewModel obj)
        {
            // Same visibility split as the category list pair: the Window and Garmevo find/replace
            // items show under opposite key map states.
            obj.IsVisible = _qMenu != null && _qMenu.IsKeyMapState1();
            return true;
        }

        private bool CanExecuteGarmevoFindReplaceMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && !_qMenu.IsKeyMapState1();
            return true;
        }

        private bool CanExecuteWindowCutMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && _qMenu.IsKeyMapState1();
            // Visibility follows the key map, while enablement needs the focus on an edit field
            // and no register popup. IsOnEditField is read first, so when it is false the && stops
            // before _qMenu is consulted.
            return NativeClipboardHelper.IsOnEditField && _qMenu != null && !_qMenu.IsRegisterPopup();
        }

        private bool CanExecuteGarmevoCutMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && !_qMenu.IsKeyMapState1();
            // Enablement is identical to the Window cut item, so only visibility separates the
            // two.
            return NativeClipboardHelper.IsOnEditField && _qMenu != null && !_qMenu.IsRegisterPopup();
        }

        private bool CanExecuteWindowCopyMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && _qMenu.IsKeyMapState1();
            // Copy uses the same enablement rule as cut.
            return NativeClipboardHelper.IsOnEditField && _qMenu != null && !_qMenu.IsRegisterPopup();
        }

        private bool CanExecuteGarmevoCopyMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && !_qMenu.IsKeyMapState1();
            return NativeClipboardHelper.IsOnEditField && _qMenu != null && !_qMenu.IsRegisterPopup();
        }

        private bool CanExecuteWindowPasteMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && _qMenu.IsKeyMapState1();
            // Paste adds Clipboard.ContainsText, evaluated first on each query. Example: with only
            // non-text data on the clipboard, paste stays disabled even while an edit field has
            // focus.
            return Clipboard.ContainsText() && NativeClipboardHelper.IsOnEditField && _qMenu != null && !_qMenu.IsRegisterPopup();
        }

        private bool CanExecuteGarmevoPasteMenuItem(MenuItemViewModel obj)
        {
            obj.IsVisible = _qMenu != null && !_qMenu.IsKeyMapState1();
            // Same rule as the Window paste item, with the key map condition reversed for
            // visibility.
            return Clipboard.ContainsText() && NativeClipboardHelper.IsOnEditField && _qMenu != null && !_qMenu.IsRegisterPopup();
        }

        private bool CanExecuteReconciliationReportMenuItem(MenuItemViewModel arg)
        {
            // Used by the banking Reconciliation entry. It is disabled when _qMenu is null or no
            // account exists, and its visibility is left unchanged.
            return _qMenu != null && _qMenu.AnyAccountExist();
        }

        private bool CanExecuteDockHelpToDoMenuItem(MenuItemViewModel obj)
        {
            // Sets IsChecked instead of IsVisible, so the item is always shown and enabled. Its
            // check mark follows IsSidebarDock and is cleared when _qMenu is null.
            obj.IsChecked = _qMenu != null && _qMenu.IsSidebarDock();
            return true;
        }
        #endregion
    }
}
