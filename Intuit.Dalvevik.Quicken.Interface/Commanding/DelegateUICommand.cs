using System;
using System.Windows.Input;

namespace Intuit.Dalvevik.Quicken.Interface.Commanding
{
    /// <summary>
    /// Command of a menu item or shortcut: WPF asks it again whenever it re-queries its commands,
    /// so items whose can-execute sets their visibility follow the engine's state.
    /// </summary>
    public class DelegateUICommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public DelegateUICommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }
}
