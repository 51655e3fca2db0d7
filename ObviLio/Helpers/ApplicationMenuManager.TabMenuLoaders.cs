/*
 * Refreshes the dynamic parts of tab menus. Most handlers take the parent MenuItemViewModel and
 * delete the children they inserted on the previous call, which are tracked in a per-section list
 * field. They then ask _qMenu for the current items and wrap each in a new MenuItemViewModel that
 * carries its id and input gesture. The new list is spliced into the parent's Children: view lists
 * near the top, account lists at the end, and a few extra entries at fixed positions. The tracking
 * fields are the state shared between calls, because each handler reassigns its field to the items
 * it just inserted so the next load can remove them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using ObviLio.ViewModels;
using ObviLio.Resources.Strings.Menus;
using InsideQuicken;
using Intuit.Dalvevik.Quicken.Interface.App;
using ObviLio.Helpers;

namespace ObviLio.Helpers {
    public partial class ApplicationMenuManager {

        /// <summary>
        /// Puts the current bills views right after the menu's first child. The previous batch is
        /// removed first; otherwise every load would stack another copy of the same views.
        /// </summary>
        private void OnLoadBillsViews(MenuItemViewModel obj) {
            if (_billsViewChildren != null && _billsViewChildren.Count > 0)
                _billsViewChildren.ForEach(x => obj.Children.Remove(x));

            // A fresh list replaces the field so it holds exactly the instances inserted below,
            // which the next call removes.
            _billsViewChildren = new List<MenuItemViewModel>();
            _billsViewChildren.AddRange(_qMenu.GetViewsBills().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            // Math.Min keeps the index legal: in an empty menu the views start at 0, otherwise at
            // 1, after the first child.
            obj.Children.InsertRange(Math.Min(1, obj.Children.Count), _billsViewChildren);
        }

        /// <summary>
        /// Refreshes two reminder groups in sequence, each removed through its own tracking field
        /// before being regenerated.
        /// </summary>
        private void OnLoadBillsAddReminder(MenuItemViewModel obj) {
            if (_billsTransferReminderChildren != null && _billsTransferReminderChildren.Count > 0)
                _billsTransferReminderChildren.ForEach(x => obj.Children.Remove(x));
            _billsTransferReminderChildren = new List<MenuItemViewModel>();
            _billsTransferReminderChildren.AddRange(_qMenu.GetTransferReminderItem().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));
            // Transfer reminders go at index 2, or at the end when there are fewer children;
            // invoice reminders below are appended at the end instead.
            obj.Children.InsertRange(Math.Min(2, obj.Children.Count), _billsTransferReminderChildren);

            // The old invoice reminders are taken out only after the transfer group has been
            // reinserted, so the index 2 used above still counts them. For example, one fixed
            // child plus two old invoice reminders gives Count 3, so transfer reminders go to
            // index 2 rather than to the end.
            if (_billsInvoiceReminderChildren != null && _billsInvoiceReminderChildren.Count > 0)
                _billsInvoiceReminderChildren.ForEach(x => obj.Children.Remove(x));
            _billsInvoiceReminderChildren = new List<MenuItemViewModel>();
            _billsInvoiceReminderChildren.AddRange(_qMenu.GetInvoiceReminderItem().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));
            // Appended, so invoice reminders end up after every other child present at this point.
            obj.Children.AddRange(_billsInvoiceReminderChildren);
        }

        /// <summary>
        /// Same pattern for the spending tab, filled from the banking views query; the views land
        /// at index 1, or at 0 in an empty menu.
        /// </summary>
        private void OnLoadSpendingViews(MenuItemViewModel obj) {
            if (_spendingViewChildren != null && _spendingViewChildren.Count > 0)
                _spendingViewChildren.ForEach(x => obj.Children.Remove(x));

            _spendingViewChildren = new List<MenuItemViewModel>();
            _spendingViewChildren.AddRange(_qMenu.GetViewsBanking().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));
            
            obj.Children.InsertRange(Math.Min(1, obj.Children.Count), _spendingViewChildren);
        }

        /// <summary>
        /// Account entries for the spending menu, regenerated from the bank account query on each
        /// call.
        /// </summary>
        private void OnLoadSpendingAccts(MenuItemViewModel obj) {
            if (_spendingAccounts != null && _spendingAccounts.Count > 0)
                _spendingAccounts.ForEach(x => obj.Children.Remove(x));
            _spendingAccounts = new List<MenuItemViewModel>();
            _spendingAccounts.AddRange(_qMenu.GetBankAccounts().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            // Appending keeps the accounts below the fixed items and any views inserted at index
            // 1.
            obj.Children.AddRange(_spendingAccounts);
        }

        /// <summary>
        /// Investing views are removed and rebuilt like the other view lists, then inserted after
        /// the first child.
        /// </summary>
        private void OnLoadInvestingViews(MenuItemViewModel obj) {
            if (_investingViewChildren != null && _investingViewChildren.Count > 0)
                _investingViewChildren.ForEach(x => obj.Children.Remove(x));
            _investingViewChildren = new List<MenuItemViewModel>();
            _investingViewChildren.AddRange(_qMenu.GetViewsInvesting().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));
            
            obj.Children.InsertRange(Math.Min(1, obj.Children.Count), _investingViewChildren);
        }

        /// <summary>
        /// Investing accounts are removed and rebuilt from _qMenu, then appended to the end.
        /// </summary>
        private void OnLoadInvestingAccts(MenuItemViewModel obj) {
            if (_investingAccounts != null && _investingAccounts.Count > 0)
                _investingAccounts.ForEach(x => obj.Children.Remove(x));
            _investingAccounts = new List<MenuItemViewModel>();
            _investingAccounts.AddRange(_qMenu.GetInvestingAccounts().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            obj.Children.AddRange(_investingAccounts);
        }

        /// <summary>
        /// Fills the planning menu in three steps whose order matters: views at index 1, then the
        /// itemized deduction estimator at index 15, then the tax withholding estimator in place of
        /// a child with its text. Each later position is counted after the earlier insertions have
        /// shifted the list.
        /// </summary>
        private void OnLoadPlanningChildren(MenuItemViewModel obj) {
            if (_planningViewChildren != null && _planningViewChildren.Count > 0)
                _planningViewChildren.ForEach(x => obj.Children.Remove(x));

            _planningViewChildren = new List<MenuItemViewModel>();
            _planningViewChildren.AddRange(_qMenu.GetViewsPlanning().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            obj.Children.InsertRange(Math.Min(1, obj.Children.Count), _planningViewChildren);

            // Example: a menu with 3 children gets 2 views at indices 1 and 2, giving 5 children,
            // so Math.Min(15, 5) appends the estimator at the end.
            if (_planningItemizedDeductionEstimator != null && _planningItemizedDeductionEstimator.Count > 0)
                _planningItemizedDeductionEstimator.ForEach(x => obj.Children.Remove(x));
            _planningItemizedDeductionEstimator = new List<MenuItemViewModel>();
            // Unlike the plain entries, these items get OnMenuItemExecuted and their own
            // can-execute check, and they show the resource text rather than the lookup's text.
            // The lookup may return zero or several items, and each becomes one entry.
            _planningItemizedDeductionEstimator.AddRange(_qMenu.MatchPNFName(MenuResources.ItemizedDeductionEstimatorMenuItem).Select(item => new MenuItemViewModel(OnMenuItemExecuted, CanExecuteItemizedDeductionEstimatorMenuItem, false, true) {
                MenuItemText = MenuResources.ItemizedDeductionEstimatorMenuItem,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));
            // Fixed index 15, or the end when the menu holds fewer children.
            obj.Children.InsertRange(Math.Min(15, obj.Children.Count), _planningItemizedDeductionEstimator);


            // No removal step comes before this; the field is simply replaced, and the swap below
            // works on whatever child carries the estimator text.
            _planningTaxWithHoldingEstimator = new List<MenuItemViewModel>();
            _planningTaxWithHoldingEstimator.AddRange(_qMenu.MatchPNFName(MenuResources.TaxWithholdingEstimatorMenuItem).Select(item => new MenuItemViewModel(OnMenuItemExecuted, CanExecuteTaxWithHoldingEstimatorMenuItem, false, true) {
                MenuItemText = MenuResources.TaxWithholdingEstimatorMenuItem,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            // Nothing here removes a previously inserted tax withholding list, so this
            // lookup finds the first child whose text equals the resource string; since each
            // generated item carries that same text, a later load finds the generated item rather
            // than a placeholder.
            var matchingChildren = obj.Children.Where(x => x.MenuItemText != null && 0 == x.MenuItemText.CompareTo(MenuResources.TaxWithholdingEstimatorMenuItem));
            // When no child matches, FirstOrDefault gives null, which IndexOf reports as -1 unless
            // the menu holds a null child, so the menu stays unchanged.
            var indexOfTaxWithholdChild = obj.Children.IndexOf(matchingChildren.FirstOrDefault());
            if (indexOfTaxWithholdChild != -1) {
                obj.Children.RemoveAt(indexOfTaxWithholdChild);
                // The matched child is swapped for the new list at its own index. An empty lookup
                // result therefore removes the entry, and several results take its place in order.
                obj.Children.InsertRange(indexOfTaxWithholdChild, _planningTaxWithHoldingEstimator);
            }
        }

        /// <summary>
        /// Property and debt views go after the first child, replacing the batch inserted by the
        /// previous call.
        /// </summary>
        private void OnLoadPropertyNDebtViews(MenuItemViewModel obj) {
            if (_PropertyNDebtChildren != null && _PropertyNDebtChildren.Count > 0)
                _PropertyNDebtChildren.ForEach(x => obj.Children.Remove(x));
            _PropertyNDebtChildren = new List<MenuItemViewModel>();
            _PropertyNDebtChildren.AddRange(_qMenu.GetViewsProperty().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            obj.Children.InsertRange(Math.Min(1, obj.Children.Count), _PropertyNDebtChildren);
        }

        /// <summary>
        /// Property and debt accounts come from the house account query and are appended at the end
        /// once the old batch is removed.
        /// </summary>
        private void OnLoadPropertyNDebtAccts(MenuItemViewModel obj) {
            if (_PropertyNDebtAccts != null && _PropertyNDebtAccts.Count > 0)
                _PropertyNDebtAccts.ForEach(x => obj.Children.Remove(x));
            _PropertyNDebtAccts = new List<MenuItemViewModel>();
            _PropertyNDebtAccts.AddRange(_qMenu.GetHouseAccts().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            obj.Children.AddRange(_PropertyNDebtAccts);
        }

        /// <summary>
        /// Two groups: business views at index 1, then the entries from the ENV lookup at index 19.
        /// </summary>
        private void OnLoadBusinessChildren(MenuItemViewModel obj) {
            if (_businessViewsChildren != null && _businessViewsChildren.Count > 0)
                _businessViewsChildren.ForEach(x => obj.Children.Remove(x));
            _businessViewsChildren = new List<MenuItemViewModel>();
            _businessViewsChildren.AddRange(_qMenu.GetViewsBusiness().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));
            obj.Children.InsertRange(Math.Min(1, obj.Children.Count), _businessViewsChildren);

            // The old ENV entries are removed after the new views are in, so index 19 below is
            // measured on a menu that has the new views and none of the old ENV entries.
            if (_businessENVChildren != null && _businessENVChildren.Count > 0)
                _businessENVChildren.ForEach(x => obj.Children.Remove(x));
            _businessENVChildren = new List<MenuItemViewModel>();
            // Each entry's text is the resource prefix followed by the item's own text; the id and
            // gesture come from the item unchanged.
            _businessENVChildren.AddRange(_qMenu.GetMatchPNFENV().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = MenuResources.BusinessENVMenuItem + item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));
            // Fixed index 19, or the end when the menu holds fewer children.
            obj.Children.InsertRange(Math.Min(19, obj.Children.Count), _businessENVChildren);
        }

        /// <summary>
        /// Business accounts are regenerated from the business account query and appended at the
        /// end.
        /// </summary>
        private void OnLoadBusinessAccts(MenuItemViewModel obj) {
            if (_businessAccounts != null && _businessAccounts.Count > 0)
                _businessAccounts.ForEach(x => obj.Children.Remove(x));
            _businessAccounts = new List<MenuItemViewModel>();
            _businessAccounts.AddRange(_qMenu.GetBizAccounts().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            obj.Children.AddRange(_businessAccounts);
        }

        /// <summary>
        /// Views for the RPM tab are removed and rebuilt, then inserted at index 1, or at 0 in an
        /// empty menu.
        /// </summary>
        private void OnLoadRPMViews(MenuItemViewModel obj) {
            if (_RPMViewsChildren != null && _RPMViewsChildren.Count > 0)
                _RPMViewsChildren.ForEach(x => obj.Children.Remove(x));
            _RPMViewsChildren = new List<MenuItemViewModel>();
            _RPMViewsChildren.AddRange(_qMenu.GetViewsRPM().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            obj.Children.InsertRange(Math.Min(1, obj.Children.Count), _RPMViewsChildren);
        }

        /// <summary>
        /// Rental accounts for the RPM tab are appended once the previous batch has been removed.
        /// </summary>
        private void OnLoadRPMAccts(MenuItemViewModel obj) {
            if (_RPMAccounts != null && _RPMAccounts.Count > 0)
                _RPMAccounts.ForEach(x => obj.Children.Remove(x));
            _RPMAccounts = new List<MenuItemViewModel>();
            _RPMAccounts.AddRange(_qMenu.GetRentalAccounts().Select(item => new MenuItemViewModel(false, true) {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            obj.Children.AddRange(_RPMAccounts);
        }
    }
}
