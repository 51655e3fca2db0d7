using System;
using System.Windows;
using System.Windows.Interactivity;
using Intuit.Dalvevik.Map.ViewModels;

namespace Intuit.Dalvevik.Map.Triggers
{
    /// <summary>
    /// Shows the view model an interaction request raised in a modal window owned by the
    /// element's window, its view picked by data template, and calls the request back when the
    /// window closes.
    /// </summary>
    public class DialogTrigger : TriggerAction<FrameworkElement>
    {
        /// <summary>
        /// The dialog view model while its window is open, else null.
        /// </summary>
        public IDialogViewModel ViewModel { get; private set; }

        protected override void Invoke(object parameter)
        {
            // The arguments are an InteractionRequestedEventArgs<T> of the request's T.
            object context = parameter.GetType().GetProperty("Context").GetValue(parameter, null);
            var callback = (Action)parameter.GetType().GetProperty("Callback").GetValue(parameter, null);

            Window owner = Window.GetWindow(AssociatedObject);
            var dialog = new Window
            {
                Content = context,
                Owner = owner,
                Title = owner != null ? owner.Title : null,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                ResizeMode = ResizeMode.NoResize
            };

            ViewModel = context as IDialogViewModel;
            EventHandler closeRequested = (sender, e) => dialog.Close();
            if (ViewModel != null)
            {
                if (ViewModel.FullScreenMode)
                {
                    dialog.SizeToContent = SizeToContent.Manual;
                    dialog.WindowState = WindowState.Maximized;
                }
                ViewModel.RequestDialogClose += closeRequested;
                dialog.Closing += ViewModel.OnDialogWindowClosing;
            }

            try
            {
                dialog.ShowDialog();
            }
            finally
            {
                if (ViewModel != null)
                {
                    ViewModel.RequestDialogClose -= closeRequested;
                    ViewModel = null;
                }
            }

            callback();
        }
    }
}
