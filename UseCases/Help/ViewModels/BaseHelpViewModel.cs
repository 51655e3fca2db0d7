using System;
using System.ComponentModel;
using Intuit.Dalvevik.Map.ViewModels;
using Intuit.Dalvevik.Quicken.Interface.App;

namespace UseCases.Help.ViewModels
{
    /// <summary>
    /// Base HelpPage view model class
    /// </summary>
    public class BaseHelpViewModel : ViewModelBase, IDialogViewModel
    {
        /// <summary>
        /// Closes the dialog
        /// </summary>
        public event EventHandler RequestDialogClose;

        /// <summary>
        /// Handles closing of the wizard window
        /// </summary>
        /// <param name="sender">The Main View Model</param>
        /// <param name="e">The close event</param>
        public void OnDialogWindowClosing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        ///  The help text source path
        /// </summary>
        public string HelpSource
        {
            // File path that HelpWebBrowserBehavior reads when the browser loads. Setting it later
            // does not reload the page, because no change notification is raised.
            get;
            set;

        }

        /// <summary>
        ///  Gets or sets helpItemID
        /// </summary>
        public int HelpItemID { get; set; }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        public void CloseDialog()
        {
            RequestDialogClose(this, EventArgs.Empty);
        }

        /// <summary>
        /// Defaults to false (restore to original size)
        /// </summary>
        public bool FullScreenMode
        {
            // Always false, so the help dialog keeps its normal size.
            get { return false; }
        }

        /// <summary>
        /// The property is virtual so derived view models can override it. The setter raises no
        /// property change notification.
        /// </summary>
        private bool _FeatureInProgress;
        /// <summary>
        /// Gets whether the feature is or in progress
        /// </summary>
        public virtual bool FeatureInProgress
        {
            get
            {
                return _FeatureInProgress;
            }
            set
            {
                _FeatureInProgress = value;
            }
        }
    }
}
