using System;
using System.ComponentModel;

namespace Intuit.Dalvevik.Map.ViewModels
{
    /// <summary>
    /// A view model shown as a dialog: it asks its host to close it through RequestDialogClose
    /// and hears of the window closing through OnDialogWindowClosing.
    /// </summary>
    public interface IDialogViewModel
    {
        event EventHandler RequestDialogClose;

        bool FullScreenMode { get; }

        bool FeatureInProgress { get; set; }

        void OnDialogWindowClosing(object sender, CancelEventArgs e);

        void CloseDialog();
    }
}
