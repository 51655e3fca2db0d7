/*
 * A window-wide shortcut whose execute and can-execute delegates receive this view model itself as
 * their argument, because the constructor sets CommandParameter to this before InitializeViewModel
 * builds RunItemCommand.
 */
using System;

namespace ObviLio.ViewModels
{
    /// <summary>
    /// A window-wide shortcut that is not a menu item.
    /// </summary>
    public class GlobalGestureViewModel : InputGestureViewModel<GlobalGestureViewModel>
    {
        public GlobalGestureViewModel(Action<GlobalGestureViewModel> executeCommandDelegate,
            Func<GlobalGestureViewModel, bool> canExecuteCommandDelegate)
        {
            ExecuteCommandDelegate = executeCommandDelegate;
            CanExecuteCommandDelegate = canExecuteCommandDelegate;
            CommandParameter = this;
            InitializeViewModel();
        }
    }
}
