/*
 * Builds the changing children of several menu items from entries that _qMenu returns, and adds
 * clipboard, focus and callback helpers to the menu manager. Most builders keep the items they
 * inserted in a field, so the next call removes exactly those items before adding new ones and
 * leaves the other children in place. The memorized reports builder and the transaction builder
 * instead empty the whole child list first. Each new item copies its id and keyboard gesture from
 * its source entry. The clipboard handlers send a window message to the current edit handle and
 * then give focus back to that handle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Intuit.Dalvevik.Map.Helpers;
using Intuit.Dalvevik.Quicken.Interface.App;
using InsideQuicken;
using ObviLio.ViewModels;
using ObviLio.Resources.Strings.Menus;
using ObviLio.Extensions;

namespace ObviLio.Helpers
{
    public partial class ApplicationMenuManager
    {
        #region View Menu Submenu builder

        /// <summary>
        /// Refreshes the mobile and alerts entries from GetViewsMobile. The removal step matches
        /// items by reference, so it depends on the field still holding the same instances that the
        /// previous call placed in obj.Children.
        /// </summary>
        private void OnLoadMobileAndAlertsViews(MenuItemViewModel obj)
        {
            // The null check covers the first call, when no entries have been inserted yet.
            if (_mobileandAlertsViewsChildren != null && _mobileandAlertsViewsChildren.Count > 0)
            {
                _mobileandAlertsViewsChildren.ForEach(x => obj.Children.Remove(x));
            }

            // A new list is built so that the field records only this call's items, which are the
            // ones the next call will remove.
            _mobileandAlertsViewsChildren = new List<MenuItemViewModel>();
            _mobileandAlertsViewsChildren.AddRange(_qMenu.GetViewsMobile().Select(item => new MenuItemViewModel(false, true)
            {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            // Insertion at index 1 keeps the first child in place ahead of the dynamic entries.
            obj.Children.InsertRange(Math.Min(1, obj.Children.Count), _mobileandAlertsViewsChildren);
        }


        /// <summary>
        /// Follows the same remove-then-insert steps as the mobile builder, but takes its entries
        /// from GetViewsServices and tracks them in its own field.
        /// </summary>
        private void OnLoadTipsAndTutorialViews(MenuItemViewModel obj)
        {
            if (_tipsAndTutorialViewsChildren != null && _tipsAndTutorialViewsChildren.Count > 0)
            {
                _tipsAndTutorialViewsChildren.ForEach(x => obj.Children.Remove(x));
            }

            _tipsAndTutorialViewsChildren = new List<MenuItemViewModel>();
            _tipsAndTutorialViewsChildren.AddRange(_qMenu.GetViewsServices().Select(item => new MenuItemViewModel(false, true)
            {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            // Math.Min keeps the index valid. With no children the index is 0; with three children
            // it is 1, so the first child stays on top and the new entries follow it.
            obj.Children.InsertRange(Math.Min(1, obj.Children.Count), _tipsAndTutorialViewsChildren);
        }

        /// <summary>
        /// Follows the same remove-then-insert steps, with entries taken from GetViewsAddon.
        /// </summary>
        private void OnLoadAddonServicesViews(MenuItemViewModel obj)
        {
            if (_addonServicesViewsChildren != null && _addonServicesViewsChildren.Count > 0)
            {
                _addonServicesViewsChildren.ForEach(x => obj.Children.Remove(x));
            }

            _addonServicesViewsChildren = new List<MenuItemViewModel>();
            _addonServicesViewsChildren.AddRange(_qMenu.GetViewsAddon().Select(item => new MenuItemViewModel(false, true)
            {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));
            // The entries go directly after the first child, ahead of any static children that
            // come after it.
            obj.Children.InsertRange(Math.Min(1, obj.Children.Count), _addonServicesViewsChildren);
        }

        #endregion

        #region Reports Menu Submenu builder

        /// <summary>
        /// Rebuilds the saved reports submenu from scratch. Clearing every child means that
        /// anything the submenu should show must be added by this method. Each report also gets its
        /// own nested children from BuildSubMenu.
        /// </summary>
        private void OnLoadMemorizedReportsandGraphs(MenuItemViewModel obj)
        {
            obj.Children.Clear();
            _memorizedReportsandGraphsChildren = new List<MenuItemViewModel>();
            _memorizedReportsandGraphsChildren.AddRange(_qMenu.GetReportName().Select(item => new MenuItemViewModel(false, true)
            {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey,
                Children = BuildSubMenu(item),
            }));
            // A "more saved reports" entry with Uid 7470 is added, after a MenuItemViewModel(true,
            // true) item, only when there are at least 20 reports. For example, 19 reports add no
            // such entry and 20 reports add it.
            if (_memorizedReportsandGraphsChildren.Count >= 20)
            {
                var MoreReports = new List<MenuItemViewModel>
                                  {
                                      new MenuItemViewModel(true, true),
                                      new MenuItemViewModel(false, true) { Uid = 7470, MenuItemText = MenuResources.MoreSavedReportsAndGraphs}
                                  };
                _memorizedReportsandGraphsChildren.AddRange(MoreReports);
            }

            // These two trailing items are always appended, whatever the number of reports,
            // including when there are none.
            var AddReportsItems = new List<MenuItemViewModel>
                                  {
                                      new MenuItemViewModel(true, true),
                                      new MenuItemViewModel(false, true) {MenuItemText = MenuResources.Reports_AddReportstoToolbar, Uid = 7494 }
                                  };

            _memorizedReportsandGraphsChildren.AddRange(AddReportsItems);
            obj.Children.AddRange(_memorizedReportsandGraphsChildren);
            // Among the builders in this file, only this one calls RaiseMenuChanged after
            // rebuilding.
            RaiseMenuChanged();
        }
        #endregion

        #region Investing Tools Menu Submenu Builder
        /// <summary>
        /// Rebuilds the investing tools entries. The asset allocation item is found by matching its
        /// resource name, and its text comes from that resource rather than from the matched entry.
        /// </summary>
        private void OnLoadInvestingToolsChildren(MenuItemViewModel obj)
        {
            if (_investingAssetAllocationGuide != null && _investingAssetAllocationGuide.Count > 0)
            {
                _investingAssetAllocationGuide.ForEach(x => obj.Children.Remove(x));
            }

            _investingAssetAllocationGuide = new List<MenuItemViewModel>();
            _investingAssetAllocationGuide.AddRange(_qMenu.MatchPNFName(MenuResources.AssetAllocationGuideMenuItem).Select(item => new MenuItemViewModel(false, true)
            {
                MenuItemText = MenuResources.AssetAllocationGuideMenuItem,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            // Inserting at index 0 is valid for any list length and puts the guide first.
            obj.Children.InsertRange(0, _investingAssetAllocationGuide);

            // The RRSP summary entries are built only when both checks pass, and they are then
            // appended after the existing children.
            if (_qMenu.DeluxeVersion() && _qMenu.Country_CA())
            {
                if (_investingRRSPSummary != null && _investingRRSPSummary.Count > 0)
                {
                    _investingRRSPSummary.ForEach(x => obj.Children.Remove(x));
                }

                _investingRRSPSummary = new List<MenuItemViewModel>();
                _investingRRSPSummary.AddRange(_qMenu.MatchPNFName(MenuResources.RRSPSummaryMenuItem).Select(item => new MenuItemViewModel(false, true)
                {
                    MenuItemText = MenuResources.RRSPSummaryMenuItem,
                    Uid = item.MenuId,
                    InputGestureModifier = item.InputGestureModifier,
                    InputGestureKey = item.InputGestureKey
                }));

                obj.Children.AddRange(_investingRRSPSummary);
            }

        }
        #endregion

        #region Business Services Menu Submenu Builder
        /// <summary>
        /// Builds two groups in order. First come the ENV entries, each with a resource prefix
        /// added to its text. Then come four named services, a MenuItemViewModel(true, true) item,
        /// and the show-all entry. Each group is tracked in its own field so it can be removed on
        /// its own.
        /// </summary>
        private void OnLoadBusinessServices(MenuItemViewModel obj)
        {
            #region Business Services ENV Menu

            if (_BusinessServicesENVChildren != null && _BusinessServicesENVChildren.Count > 0)
            {
                _BusinessServicesENVChildren.ForEach(x => obj.Children.Remove(x));
            }

            _BusinessServicesENVChildren = new List<MenuItemViewModel>();
            // The displayed text is the resource prefix joined directly to the entry's own text,
            // with no separator added between them.
            _BusinessServicesENVChildren.AddRange(_qMenu.GetMatchPNFENV().Select(item => new MenuItemViewModel(false, true)
            {
                MenuItemText = MenuResources.BusinessServiceENVMenuItem + item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));
            obj.Children.AddRange(_BusinessServicesENVChildren);
            #endregion
            // Removing this group uses only its own field, so the ENV entries added just above
            // stay in place.
            if (_businessServicesChildren != null && _businessServicesChildren.Count > 0)
            {
                _businessServicesChildren.ForEach(x => obj.Children.Remove(x));
            }

            _businessServicesChildren = new List<MenuItemViewModel>();
            // When a name lookup returns no entries, that service is simply left out, and the
            // services that remain keep this order.
            _businessServicesChildren.AddRange(_qMenu.MatchPNFName(MenuResources.Business_BusinessServices_AcceptCreditCardsMenuItem).Select(item => new MenuItemViewModel(false, true)
            {
                MenuItemText =MenuResources.Business_BusinessServices_AcceptCreditCardsMenuItem,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));
            _businessServicesChildren.AddRange(_qMenu.MatchPNFName(MenuResources.Business_BusinessServices_CreateABusinessPlanMenuItem).Select(item => new MenuItemViewModel(false, true)
            {
                MenuItemText = MenuResources.Business_BusinessServices_CreateABusinessPlanMenuItem,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));
            _businessServicesChildren.AddRange(_qMenu.MatchPNFName(MenuResources.Business_BusinessServices_PayYourEmployeesMenuItem).Select(item => new MenuItemViewModel(false, true)
            {
                MenuItemText = MenuResources.Business_BusinessServices_PayYourEmployeesMenuItem,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));
            _businessServicesChildren.AddRange(_qMenu.MatchPNFName(MenuResources.Business_BusinessServices_ManageAPwithQuickenBillPayMenuItem).Select(item => new MenuItemViewModel(false, true)
            {
                MenuItemText = MenuResources.Business_BusinessServices_ManageAPwithQuickenBillPayMenuItem,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));
            // This item is added whatever the lookups return, so it appears even when no service
            // matched.
            _businessServicesChildren.Add(new MenuItemViewModel(true, true));
            _businessServicesChildren.AddRange(_qMenu.MatchPNFName(MenuResources.ShowAllServicesMenuItem).Select(item => new MenuItemViewModel(false, true)
            {
                MenuItemText = MenuResources.ShowAllServicesMenuItem,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));


            // Both groups are appended after the children that already existed, so the ENV entries
            // come before the services.
            obj.Children.AddRange(_businessServicesChildren);
        }

        #endregion

        #region Switch to TurboTax Menu submenu Builder
        /// <summary>
        /// Refreshes the TurboTax entries, which come from GetMatchPNFENV filtered by a resource
        /// name, and places them at the top of the submenu.
        /// </summary>
        private void OnLoadTurboTaxChildren(MenuItemViewModel obj)
        {
            if (_planningWebTurboTax != null && _planningWebTurboTax.Count > 0)
            {
                _planningWebTurboTax.ForEach(x => obj.Children.Remove(x));
            }

            _planningWebTurboTax = new List<MenuItemViewModel>();
            _planningWebTurboTax.AddRange(_qMenu.GetMatchPNFENV(MenuResources.TurbotaxENVMenuItem).Select(item => new MenuItemViewModel(false, true)
            {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            obj.Children.InsertRange(0, _planningWebTurboTax);

        }
        #endregion

        #region Reports Menu ENVMenu Submenu builder
        /// <summary>
        /// Works like the business ENV group but uses the report prefix. The entries are appended
        /// at the end and tracked in their own field.
        /// </summary>
        private void OnLoadReportsENVChildren(MenuItemViewModel obj)
        {
            if (_reportsENVChildren != null && _reportsENVChildren.Count > 0)
            {
                _reportsENVChildren.ForEach(x => obj.Children.Remove(x));
            }

            _reportsENVChildren = new List<MenuItemViewModel>();
            _reportsENVChildren.AddRange(_qMenu.GetMatchPNFENV().Select(item => new MenuItemViewModel(false, true)
            {
                MenuItemText = MenuResources.ReportENVMenuItem + item.Text,
                Uid = item.MenuId,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey
            }));

            obj.Children.AddRange(_reportsENVChildren);

        }
        #endregion

        #region Transaction Menu Submenu Builder

        /// <summary>
        /// Rebuilds the transaction submenu from the extension transaction menus, with a command,
        /// checked state and nested children on each item.
        /// </summary>
        private void OnLoadTxnChildren(MenuItemViewModel obj)
        {
            // Every child is dropped before the extension items are appended.
            for (int i = obj.Children.Count - 1; i >= 0; i--)
            {
                // The loop walks backwards, so each RemoveAt leaves the indexes still to be
                // visited unchanged.
                obj.Children.RemoveAt(i);
            }

            _transactionChildren = new List<MenuItemViewModel>();
            // The enabled predicate reads the source entry's Enabled each time it runs. An entry
            // whose text is "SEP" passes true for the third constructor argument.
            // ShouldExecuteOnce is set on every item.
            _transactionChildren.AddRange(_qMenu.GetExtTxnMenus().Select(item => new MenuItemViewModel(OnMenuItemExecuted, x => item.Enabled, item.Text == "SEP", true)
            {
                MenuItemText = item.Text,
                Uid = item.MenuId,
                IsChecked = item.Checked,
                InputGestureModifier = item.InputGestureModifier,
                InputGestureKey = item.InputGestureKey,
                Children = BuildSubMenu(item),
                ShouldExecuteOnce = true
            }));
            // The items are appended to what is now an empty list, so the submenu holds only these
            // items.
            obj.Children.AddRange(_transactionChildren);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clean double ampersand charactr
        /// </summary>
        /// <param name="str">Input String </param>
        /// <returns>Output string</returns>
        public string CleanDoubleAmpersand(string str)
        {
            // A '&' is dropped when the character before it in the input is the same as it, which
            // means another '&'. The check reads the input, not the output. For example, "A&&B"
            // becomes "A&B", and "A&&&B" also becomes "A&B", because both the second and the third
            // '&' follow an '&'.
            var chars =
                str.Select((c, i) => (i > 0 && str[i - 1] == str[i]) && c == '&' ? string.Empty : c.ToString(CultureInfo.InvariantCulture)).ToList();

            // The kept one-character strings are joined in order to form the result.
            var sb = new StringBuilder();
            chars.ForEach(x => sb.Append(x));
            return sb.ToString();
        }

        /// <summary>
        /// Add the given callback to the list of additional generation callbacks.
        /// </summary>
        /// <param name="additionalMenuCallback">
        /// The additional menu callback.
        /// </param>
        public void AddAdditionalMenuGenerationCallback(Action additionalMenuCallback)
        {
            // Nothing stops the same callback from being added more than once.
            this._additionalMenuCallbacks.Add(additionalMenuCallback);
        }

        /// <summary>
        /// Remove the given callback from the list of additional generation callbacks.
        /// </summary>
        /// <param name="additionalMenuCallback">
        /// The additional menu callback.
        /// </param>
        public void RemoveAdditionalMenuGenerationCallback(Action additionalMenuCallback)
        {
            // The membership check makes removing a callback that was never added a no-op.
            if (this._additionalMenuCallbacks.Contains(additionalMenuCallback))
            {
                this._additionalMenuCallbacks.Remove(additionalMenuCallback);
            }
        }

        /// <summary>
        /// Called when a submenu has been closed; resets the focus
        /// </summary>
        /// <param name="item">The MenuItemViewModel of the closed submenu</param>
        public void SubMenuClosed(MenuItemViewModel item)
        {
            // The closed item is not used. Focus is reset by passing a zero handle.
            NativeClipboardHelper.ResetFocus(IntPtr.Zero);
        }

        /// <summary>
        /// Copy button is clicked or Ctrl+C is triggered
        /// </summary>
        /// <param name="item">Menu item</param>
        public void OnCopyExecuted(MenuItemViewModel item)
        {
            // WM_COPY goes to the edit control that NativeClipboardHelper tracks. Focus is then
            // set back to that control so it keeps keyboard input after the menu closes.
            NativeMethodsHelper.SendMessage(NativeClipboardHelper.CurrentEditHandle, NativeMethodsHelper.WM_COPY, IntPtr.Zero, IntPtr.Zero);
            NativeMethodsHelper.SetFocus(NativeClipboardHelper.CurrentEditHandle);
        }

        /// <summary>
        /// Paste button is clicked or Ctrl+V is triggered
        /// </summary>
        /// <param name="item">Menu item</param>
        public void OnPasteExecuted(MenuItemViewModel item)
        {
            // The same steps as copy, but with WM_PASTE, so the edit control pastes and then gets
            // focus back.
            NativeMethodsHelper.SendMessage(NativeClipboardHelper.CurrentEditHandle, NativeMethodsHelper.WM_PASTE, IntPtr.Zero, IntPtr.Zero);
            NativeMethodsHelper.SetFocus(NativeClipboardHelper.CurrentEditHandle);
        }

        /// <summary>
        /// Cut button is clicked or Ctrl+X is triggered
        /// </summary>
        /// <param name="item">Menu item</param>
        public void OnCutExecuted(MenuItemViewModel item)
        {
            // The same steps as copy, but with WM_CUT, which removes the selection from the
            // tracked edit control.
            NativeMethodsHelper.SendMessage(NativeClipboardHelper.CurrentEditHandle, NativeMethodsHelper.WM_CUT, IntPtr.Zero, IntPtr.Zero);
            NativeMethodsHelper.SetFocus(NativeClipboardHelper.CurrentEditHandle);
        }
        #endregion

        /// <summary>
        /// Runs the accessibility handler when one is set. Without a handler, choosing this menu
        /// item does nothing.
        /// </summary>
        private void OnEnableAccessibilityItemExecuted(MenuItemViewModel obj)
        {
            if (AccessibilityEnabledHandler != null)
            {
                AccessibilityEnabledHandler.Invoke();
            }
        }
    }
}
