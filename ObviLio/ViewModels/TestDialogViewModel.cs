/*
 * Dialog view model whose one command, CloseWindowCommand, requests closing through
 * RaiseRequestDialogClose. Its OnDialogWindowClosing override is empty, so closing is never
 * cancelled.
 */
using System.ComponentModel;
using Intuit.Dalvevik.Map.ViewModels;
using Intuit.Dalvevik.Quicken.Interface.Commanding;

namespace ObviLio.ViewModels
{
    public class TestDialogViewModel : DialogViewModelBase
    {
        public TestDialogViewModel()
        {
            InitializeViewModel();
        }

        public DelegateCommand CloseWindowCommand { get; private set; }

        private void OnCloseWindowCommandExecuted()
        {
            RaiseRequestDialogClose();
        }

        public override void OnDialogWindowClosing(object sender, CancelEventArgs e)
        {
        }

        private void InitializeViewModel()
        {
            // The can-execute predicate always returns true, so the command is always enabled.
            CloseWindowCommand = new DelegateCommand(OnCloseWindowCommandExecuted, () => true);
        }
    }
}
