using System;
using System.Windows.Input;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using QuickenInteropNS;

namespace ObviLio.ViewModels
{
    /// <summary>
    /// An item run by a click or a shortcut: its own delegate when it has one, else the engine
    /// command of its Uid.
    /// </summary>
    public class InputGestureViewModel<T> : InputGestureViewModelBase, IInputGestureViewModel
    {
        private bool _isExecuting;

        public int Uid { get; set; }

        public ModifierKeys? InputGestureModifier { get; set; }

        public Key? InputGestureKey { get; set; }

        /// <summary>
        /// The item stays usable while the full-screen sign-in content is shown.
        /// </summary>
        public bool FireAlways { get; set; }

        /// <summary>
        /// A run started while the previous one has not returned is dropped.
        /// </summary>
        public bool ShouldExecuteOnce { get; set; }

        public Action<T> ExecuteCommandDelegate { get; set; }

        public Func<T, bool> CanExecuteCommandDelegate { get; set; }

        public object CommandParameter { get; set; }

        public DelegateUICommand RunItemCommand { get; private set; }

        /// <summary>
        /// Sends the item's Uid to the engine as a menu command.
        /// </summary>
        public void HandleMenuUid()
        {
            CQWAppManager.Instance().HandleMenuEvent(Uid);
        }

        protected virtual void InitializeViewModel()
        {
            RunItemCommand = new DelegateUICommand(OnRunItemCommandExecuted, CanExecuteRunItemCommand);
        }

        protected virtual bool CanExecuteRunItemCommand()
        {
            return (!FullScreenIAMInDisplay || FireAlways) &&
                   (CanExecuteCommandDelegate == null || CanExecuteCommandDelegate((T)CommandParameter));
        }

        private void OnRunItemCommandExecuted()
        {
            if (ShouldExecuteOnce && _isExecuting)
            {
                return;
            }

            _isExecuting = true;
            try
            {
                if (ExecuteCommandDelegate != null)
                {
                    ExecuteCommandDelegate((T)CommandParameter);
                }
                else
                {
                    HandleMenuUid();
                }
            }
            finally
            {
                _isExecuting = false;
            }
        }
    }
}
