/*
 * Builds the application's menu bar as a tree of MenuItemViewModel objects from a QMenu interface
 * and rebuilds it whenever that interface raises MenuChange. The constructor subscribes to
 * MenuChange and builds once. GenerateMenu then picks a mini, standard or classic layout, replaces
 * MenuItems with a new collection, runs the registered callbacks and raises MenuChanged. Items
 * built with an execute handler and a can-execute predicate get their visibility from that
 * predicate. GetAllSubMenuItemsWithGestures walks a finished tree to collect the items that carry
 * keyboard shortcuts.
 */
using System;
using System.Collections.Generic;
using InsideQuicken;
using Intuit.Dalvevik.Quicken.Interface.App;
using ObviLio.Extensions;
using ObviLio.Resources.Strings.Menus;
using ObviLio.ViewModels;
using System.Windows.Input;
using Keyboard = System.Windows.Input.Keyboard;

namespace ObviLio.Helpers
{
	public partial class ApplicationMenuManager
	{
		/// <summary>
		/// This is the source of the menu mode and country checks. The layout code and the
		/// visibility predicates here test it for null before querying it, and a null value falls
		/// through to the classic layout.
		/// </summary>
		private readonly QMenu _qMenu;
		/// <summary>
		/// These callbacks run in list order after every rebuild. They see the new MenuItems, and
		/// MenuChanged has not yet been raised when they run.
		/// </summary>
		private readonly IList<Action> _additionalMenuCallbacks;
		private List<MenuItemViewModel> _printItemsChildren;
		private List<MenuItemViewModel> _recentlyOpenedFiles;
		private List<MenuItemViewModel> _homeViewChildren;
		private List<MenuItemViewModel> _memorizedReportsandGraphsChildren;
		private List<MenuItemViewModel> _billsViewChildren;
		private List<MenuItemViewModel> _billsTransferReminderChildren;
		private List<MenuItemViewModel> _billsInvoiceReminderChildren;
		private List<MenuItemViewModel> _spendingViewChildren;
		private List<MenuItemViewModel> _spendingAccounts;
		private List<MenuItemViewModel> _investingViewChildren;
		private List<MenuItemViewModel> _investingAccounts;
		private List<MenuItemViewModel> _planningViewChildren;
		private List<MenuItemViewModel> _PropertyNDebtChildren;
		private List<MenuItemViewModel> _PropertyNDebtAccts;
		private List<MenuItemViewModel> _businessViewsChildren;
		private List<MenuItemViewModel> _businessAccounts;
		private List<MenuItemViewModel> _RPMViewsChildren;
		private List<MenuItemViewModel> _RPMAccounts;
		private List<MenuItemViewModel> _mobileandAlertsViewsChildren;
		private List<MenuItemViewModel> _tipsAndTutorialViewsChildren;
		private List<MenuItemViewModel> _addonServicesViewsChildren;
		private List<MenuItemViewModel> _investingAssetAllocationGuide;
		private List<MenuItemViewModel> _investingRRSPSummary;
		private List<MenuItemViewModel> _planningItemizedDeductionEstimator;
		private List<MenuItemViewModel> _planningTaxWithHoldingEstimator;
		private List<MenuItemViewModel> _businessServicesChildren;
		private List<MenuItemViewModel> _planningWebTurboTax;
		private List<MenuItemViewModel> _businessENVChildren;
		private List<MenuItemViewModel> _BusinessServicesENVChildren;
		private List<MenuItemViewModel> _reportsENVChildren;
		private List<MenuItemViewModel> _transactionChildren;
		/// <summary>
		/// This is raised once at the end of every GenerateMenu, after MenuItems has been replaced,
		/// so handlers should re-read MenuItems instead of keeping an earlier reference.
		/// </summary>
		public event EventHandler MenuChanged;
        public event EnableAccessibility AccessibilityEnabledHandler;

		/// <summary>
		/// The callback list must exist before InitializeManager runs, because the first
		/// GenerateMenu iterates it. Swapping these two lines would throw a NullReferenceException
		/// on construction.
		/// </summary>
		public ApplicationMenuManager(QMenu qMenu)
		{
			_qMenu = qMenu;
			_additionalMenuCallbacks = new List<Action>();
			InitializeManager();
		}


		/// <summary>
		/// Each rebuild assigns a new collection rather than mutating this one. A binding that
		/// holds the old instance keeps showing the old menu until MenuChanged prompts it to
		/// refresh.
		/// </summary>
		public ObservableCollectionExt<MenuItemViewModel> MenuItems { get; private set; }

		/// <summary>
		/// This is a plain auto-property, so it starts false and the menu built during construction
		/// is always the mini one. Setting it does not rebuild anything; the change takes effect on
		/// the next GenerateMenu call or the next MenuChange event.
		/// </summary>
		public bool CanShowStandardAndClassicMenu { get; set; }

		/// <summary>
		/// This recurses depth-first and adds a parent before its descendants. An item qualifies
		/// only when it has a modifier value, a non-null InputGestureText and UseGestureKeys set.
		/// For example, a File item without a gesture whose child Print has Ctrl plus text yields
		/// just [Print]. Each Children collection must be non-null for the walk to work.
		/// </summary>
		public IList<MenuItemViewModel> GetAllSubMenuItemsWithGestures(MenuItemViewModel menuItem)
		{
			var menusWithKeysofFilter = new List<MenuItemViewModel>();
			if (menuItem.InputGestureModifier.HasValue && menuItem.InputGestureText != null && menuItem.UseGestureKeys)
			{
				menusWithKeysofFilter.Add(menuItem);
			}
			foreach (var menuWithGestures in menuItem.Children)
			{
				menusWithKeysofFilter.AddRange(GetAllSubMenuItemsWithGestures(menuWithGestures));
			}
			return menusWithKeysofFilter;
		}

		protected virtual void RaiseMenuChanged()
		{
			// Copying the delegate to a local first means a handler that unsubscribes between the
			// null check and the call cannot cause a null invocation.
			var handler = MenuChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		private void InitializeManager()
		{
			// The subscription is made before the first build, so any later MenuChange triggers a
			// full rebuild through GenerateMenu.
			_qMenu.MenuChange += OnMenuInterfaceMenuChanged;
			GenerateMenu();
		}

		private void OnMenuInterfaceMenuChanged(object sender, EventArgs e)
		{
			GenerateMenu();
		}

		internal void GenerateMenu()
        {
            // The layout is chosen as follows. With the flag false, the menu is mini whatever the
            // QMenu state. With the flag true and MiniMode() true, it is also mini. With the flag
            // true and IsStandardMenu() true, it is standard. Every other case is classic, and
            // that includes a null _qMenu when the flag is true.
            if (!CanShowStandardAndClassicMenu || (_qMenu != null && _qMenu.MiniMode()))
            {
                MenuItems = new ObservableCollectionExt<MenuItemViewModel>(GenerateMiniMenuItems());
            }
            else
            {
                if (_qMenu != null && _qMenu.IsStandardMenu())
                    MenuItems = new ObservableCollectionExt<MenuItemViewModel>(GenerateStandardMenuItems());
                else
                    MenuItems = new ObservableCollectionExt<MenuItemViewModel>(GenerateClassicMenuItems());
            }
			// The callbacks run after the new MenuItems is assigned, so they act on the freshly
			// built tree. They run before MenuChanged, so listeners see any adjustments the
			// callbacks made.
			foreach (var menuCallback in _additionalMenuCallbacks)
			{
				menuCallback();
			}
			RaiseMenuChanged();
		}

		/// <summary>
		/// The mini layout keeps only the File and Help menus.
		/// </summary>
		private IEnumerable<MenuItemViewModel> GenerateMiniMenuItems()
		{
			var generatedMenu = new List<MenuItemViewModel>
			                    	{
			                    		BuildFileMenu(),
										BuildHelpMenu()
			                    	};
			return generatedMenu;
		}

		/// <summary>
		/// The standard layout has six top-level menus and leaves out the feature menus that only
		/// the classic layout adds.
		/// </summary>
		private IEnumerable<MenuItemViewModel> GenerateStandardMenuItems()
		{
			var generatedMenu = new List<MenuItemViewModel>
			                    	{
			                    		BuildFileMenu(),
			                    		BuildEditMenu(),
			                    		BuildViewMenu(),
			                    		BuildToolsMenu(),
			                    		BuildReportsMenu(),
										BuildHelpMenu()
			                    	};
			return generatedMenu;
		}

		/// <summary>
		/// The classic layout carries every top-level menu. Only the planning entry varies: the
		/// Canadian builder is used when _qMenu is non-null and Country_CA() returns true, and
		/// otherwise the default builder is used.
		/// </summary>
		private IEnumerable<MenuItemViewModel> GenerateClassicMenuItems()
		{
			var generatedMenu = new List<MenuItemViewModel>
			                    	{
			                    		BuildFileMenu(),
			                    		BuildEditMenu(),
			                    		BuildViewMenu(),
			                    		BuildToolsMenu(),
			                    		BuildHomeMenu(),
			                    		BuildBillsMenu(),
			                    		BuildSpendingMenu(),
			                    		BuildInvestingMenu(),
			                    		BuildPropertyAndDebtMenu(),
			                    		_qMenu != null && _qMenu.Country_CA() ? BuildPlanningMenu_CA() : BuildPlanningMenu(),
			                    		BuildBusinessMenu(),
			                    		BuildRentalPropertyMenu(),
			                    		BuildMobileAndAlertsMenu(),
			                    		BuildTipsAndTutorialsMenu(),
			                    		BuildAddonServicesMenu(),
			                    		BuildReportsMenu(),
										BuildHelpMenu()
			                    	};
			return generatedMenu;
		}

		#region Help Menu

		/// <summary>
		/// The Help root and a few items use the parameterless constructor with only initializer
		/// settings. The other items pass OnMenuItemExecuted or a dedicated handler together with a
		/// predicate. Entries created with a third constructor argument of true are the ones paired
		/// with the separator predicates.
		/// </summary>
		private MenuItemViewModel BuildHelpMenu()
		{
			var helpMenu = new MenuItemViewModel
			{
				MenuItemText = MenuResources.HelpMenuItem,
				SubmenuClosedDelegate = SubMenuClosed,
				FireAlways = true
			};
			// Children are added in the order listed here, and each predicate decides whether its
			// own entry is shown.
			helpMenu.Children.AddRange(new[]
			{
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteHelpGettingStartedGuideMenuItem)
				{
					Uid = 7749, MenuItemText = MenuResources.Help_GettingStartedGuideMenuItem,
				},
				new MenuItemViewModel
				{
					Uid = 7706,
					MenuItemText = MenuResources.Help_QuickenHelpMenuItem,
					InputGestureModifier = ModifierKeys.None,
					InputGestureKey = Key.F1,
					FireAlways = true
				},
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteHelpQuickenMobileInroTour)
				{
					Uid = 7737,
					MenuItemText = MenuResources.Help_MobileIntroduction
				},
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteHelpResetGuidanceMenuItem)
				{
					Uid = 7740, MenuItemText = MenuResources.Help_ResetGuidanceMenuItem,
				},
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteQuickenLiveCommunityMenuItemSeparator, true),
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteQuickenLiveCommunityMenuItem)
				{
					Uid = 7745, MenuItemText = MenuResources.Help_QuickenLiveCommunityMenuItem
				},
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteCanadaMenuItemSeparator, true),
				new MenuItemViewModel
				{
					Uid = 7772,
					MenuItemText = Resources.Strings.Menus.MenuResources.Help_QuickenSupportMenuItem,
					FireAlways = true
				},
				new MenuItemViewModel(OnEnableAccessibilityItemExecuted, CanExecuteEnableAccessibilityItemSeparator, true),
				new MenuItemViewModel(OnEnableAccessibilityItemExecuted, CanExecuteEnableAccessibilityItem)
				{ Uid = 117789, MenuItemText = MenuResources.Help_EnableAccessibilityMenuItem},
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteSanitizeDataFileMenuItemSeparator, true),
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteSanitizeDataFileMenuItem)
				{ Uid = 7055, MenuItemText = MenuResources.Help_SanitizeDataFileMenuItem},
				new MenuItemViewModel (OnMenuItemExecuted, CanExecuteHelpPrivacyPreferencesMenuItemSeparator, true),
				new MenuItemViewModel (OnMenuItemExecuted, CanExecuteHelpPrivacyPreferencesMenuItem)
				{ Uid = 7748, MenuItemText = MenuResources.Help_PrivacyPreferencesMenuItem},
				new MenuItemViewModel(OnHelpLogFilesItemExecuted, CanExecuteHelpLogFilesMenuItem)
				{
					Uid = 7721, MenuItemText = MenuResources.Help_LogFilesMenuItem,
					FireAlways = true
				},
				new MenuItemViewModel
				{
					Uid = 7704,
					MenuItemText = MenuResources.Help_AboutQuickenMenuItem,
					FireAlways = true
				},
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteMoreBusinessProductsMenuItem)
				{
					Uid = 7719,
					MenuItemText = MenuResources.MoreBusinessProductsMenuItem,
					FireAlways = true
				},
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteDownloadLatestVersionMenuItem)
				{
					Uid = 7717,
					MenuItemText = "_Download Latest Version"
				},
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteRegisterQuickenMenuItem)
				{
					Uid = 7806, MenuItemText = "_Register Quicken"
				},
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteRegisterQuickenMenuItemSeparator, true),
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteUnlockOnlineServicesMenuItem)
				{
					Uid = 7720,
					MenuItemText = MenuResources.UnlockOnlineServicesMenuItem
				},
				new MenuItemViewModel (OnMenuItemExecuted, CanExecuteWhichQuickenIsBestForYouMenuItem)
				{
					Uid = 7709, MenuItemText = MenuResources.Help_WhichQuickenIsBestForYouMenuItem
				},
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteAddRetirementAndOtherPlanningToolsMenuItem)
				{
					Uid = 7754, MenuItemText = MenuResources.Help_AddRetirementAndOtherPlanningToolsMenuItem
				},
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteAddInvestingAndTaxToolsMenuItem)
				{
					Uid = 7755, MenuItemText = MenuResources.Help_AddMoreInvestingAndTaxToolsMenuItem
				},
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteAddBusinessToolsMenuItem)
				{
					Uid = 7756, MenuItemText = MenuResources.Help_AddBusinessToolsMenuItem
				},
				new MenuItemViewModel(OnMenuItemExecuted, CanExecuteAddRentalPropertyMenuItem)
				{
					Uid = 7753, MenuItemText = MenuResources.Help_AddRentalPropertyToolsMenuItem
				},
				new MenuItemViewModel (OnMenuItemExecuted, CanExecuteUpgradeToQuickenHomeNBusinessMenuItemSeparator, true),
				new MenuItemViewModel (OnMenuItemExecuted, CanExecuteUpgradeToQuickenHomeNBusinessMenuItem)
				{ Uid = 7735, MenuItemText = MenuResources.UpgradeToQuickenHomeNBusinessMenuItem, FireAlways = true }
			});

			return helpMenu;
		}

		/// <summary>
		/// This predicate sets IsVisible as a side effect and returns the same value. It needs only
		/// a non-null _qMenu, so the item can appear in the mini layout as well.
		/// </summary>
		private bool CanExecuteEnableAccessibilityItem(MenuItemViewModel obj)
		{
			obj.IsVisible = (_qMenu != null);
			return obj.IsVisible;
		}

        /// <summary>
        /// This adds the CanShowStandardAndClassicMenu check to the item's own test. When that flag
        /// is false, the accessibility item can show with no separator above it.
        /// </summary>
        private bool CanExecuteEnableAccessibilityItemSeparator(MenuItemViewModel obj)
        {
            obj.IsVisible = (CanShowStandardAndClassicMenu && _qMenu != null);
            return obj.IsVisible;
        }

		#endregion

		#region Tips & Tutorials Menu

		private MenuItemViewModel BuildTipsAndTutorialsMenu()
		{
			// Unlike the Help root, the Tips & Tutorials parent has its own execute handler and
			// can-execute predicate, along with a loaded delegate and a closed delegate.
			var tipsAndTutorialMenu = new MenuItemViewModel(OnMenuItemExecuted, CanExecuteTipsNTutorialsMenuItem)
			{
				MenuItemText = MenuResources.TipsNTutorialsMenuItem,
				MenuLoadedDelegate = OnLoadTipsAndTutorialViews,
				SubmenuClosedDelegate = SubMenuClosed
			};
			// Only one child is added statically here, the item that opens the tips and tutorials
			// view.
			tipsAndTutorialMenu.Children.AddRange(new[]
			{
				new MenuItemViewModel
				{
					Uid = 6441,
					MenuItemText = MenuResources.TipsNTutorials_GoToTipsNTutorialsMenuItem,
				}
			});
			return tipsAndTutorialMenu;
		}

		#endregion
	}
}
