/*
 * View model for one menu entry or separator. It formats shortcut text from the inherited gesture
 * key and modifier, builds an automation ID from the text and Uid, and holds child items for
 * submenus. MainWindow runs MenuDelegateCommand when the item's submenu opens and
 * SubmenuDelegateCommand when it closes, and each command only invokes its matching delegate.
 * While a full-screen display flag is on, the run-command check can also hide the item.
 */
using System;
using System.Windows.Input;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using ObviLio.Extensions;

namespace ObviLio.ViewModels
{
    public class MenuItemViewModel : InputGestureViewModel<MenuItemViewModel>
    {
        /// <summary>
        /// One converter shared by all instances, created in the static constructor.
        /// </summary>
        private static readonly KeyGestureConverter KeyGestureConverter;

        private ObservableCollectionExt<MenuItemViewModel> _children;

        private bool _isChecked;

        private bool _isVisible;

        private bool _useGestureKeys;

        static MenuItemViewModel()
        {
            KeyGestureConverter = new KeyGestureConverter();
        }

        public MenuItemViewModel(bool isSeparator = false, bool isVisible = true)
        {
            IsSeparator = isSeparator;
            IsVisible = isVisible;
            InitializeViewModel();
        }

        public MenuItemViewModel(Action<MenuItemViewModel> executeCommandDelegate,
            Func<MenuItemViewModel, bool> canExecuteCommandDelegate,
            bool isSeparator = false,
            bool isVisible = true)
            : this(isSeparator, isVisible)
        {
            ExecuteCommandDelegate = executeCommandDelegate;
            CanExecuteCommandDelegate = canExecuteCommandDelegate;
            // The item is its own parameter, so both delegates receive this instance.
            CommandParameter = this;
        }

        public bool IsSeparator { get; private set; }

        public Action<MenuItemViewModel> MenuLoadedDelegate { get; set; }

        public Action<MenuItemViewModel> SubmenuClosedDelegate { get; set; }

        public string MenuItemText { get; set; }

        public string AutomationId
        {
            get
            {
                // Text plus Uid when Uid is non-zero: "Open" with Uid 12 gives "Open12" and with
                // Uid 0 just "Open"; null text with Uid 5 gives "5".
                string automationId = MenuItemText;
                if (Uid != 0)
                {
                    automationId += Uid;
                }
                return automationId;
            }
        }

        public string InputGestureText
        {
            get
            {
                // Both parts must be set. With a modifier, KeyGestureConverter formats the pair,
                // such as "Ctrl+O". With ModifierKeys.None the key name is used alone, such as
                // "F5", and Key.None gives an empty string.
                if (InputGestureModifier != null &&
                    InputGestureKey != null)
                {
                    if (InputGestureModifier != ModifierKeys.None)
                    {
                        return KeyGestureConverter.ConvertToString(
                            new KeyGesture((Key)InputGestureKey, (ModifierKeys)InputGestureModifier));
                    }

                    if (InputGestureKey == Key.None)
                    {
                        return string.Empty;
                    }

                    return InputGestureKey.ToString();
                }

                return string.Empty;
            }
        }

        public DelegateCommand MenuDelegateCommand { get; private set; }

        public DelegateCommand SubmenuDelegateCommand { get; private set; }

        public ObservableCollectionExt<MenuItemViewModel> Children
        {
            get
            {
                return _children;
            }
            set
            {
                _children = value;
                RaisePropertyChanged(() => Children);
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public bool UseGestureKeys
        {
            get
            {
                return _useGestureKeys;
            }

            set
            {
                _useGestureKeys = value;
                RaisePropertyChanged(() => UseGestureKeys);
            }
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
        }

        /// <summary>
        /// Called from the constructor after IsSeparator and IsVisible are set; it turns gesture
        /// keys off, supplies an empty child list and builds both commands.
        /// </summary>
        protected sealed override void InitializeViewModel()
        {
            base.InitializeViewModel();
            UseGestureKeys = false;
            Children = new ObservableCollectionExt<MenuItemViewModel>();
            MenuDelegateCommand = new DelegateCommand(OnMenuDelegateCommandExecuted);
            SubmenuDelegateCommand = new DelegateCommand(OnSubmenuClosedCommandExecuted);
        }

        /// <summary>
        /// While the full-screen flag is on, a visible item that is not a separator is hidden when
        /// it cannot run. Because the check requires IsVisible, an item hidden this way is never
        /// shown again by this method.
        /// </summary>
        protected override bool CanExecuteRunItemCommand()
        {
            bool canExecute = base.CanExecuteRunItemCommand();
            if (InputGestureViewModelBase.FullScreenIAMInDisplay && !IsSeparator && IsVisible)
            {
                IsVisible = canExecute;
            }

            return canExecute;
        }

        /// <summary>
        /// Does nothing when no delegate is assigned; the closed handler below works the same way.
        /// </summary>
        private void OnMenuDelegateCommandExecuted()
        {
            if (MenuLoadedDelegate != null)
            {
                MenuLoadedDelegate(this);
            }
        }

        private void OnSubmenuClosedCommandExecuted()
        {
            if (SubmenuClosedDelegate != null)
            {
                SubmenuClosedDelegate(this);
            }
        }
    }
}
