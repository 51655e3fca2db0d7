/*
 * Gives dialog view models the defaults that DialogTrigger reads. FullScreenMode stays false, so
 * the window keeps sizing to its content. CloseDialog raises RequestDialogClose, which
 * DialogTrigger subscribes to only while its window is open.
 */
using System;
using System.ComponentModel;
using Intuit.Dalvevik.Quicken.Interface.App;

namespace Intuit.Dalvevik.Map.ViewModels
{
    /// <summary>
    /// Base of the dialog view models: a normal-size dialog that closes when it raises
    /// RequestDialogClose.
    /// </summary>
    public abstract class DialogViewModelBase : ViewModelBase, IDialogViewModel
    {
        public event EventHandler RequestDialogClose;

        public virtual bool FullScreenMode
        {
            get { return false; }
        }

        public virtual bool FeatureInProgress { get; set; }

        /// <summary>
        /// DialogTrigger hooks this to the window's Closing event. An override can set e.Cancel to
        /// keep the dialog open.
        /// </summary>
        public virtual void OnDialogWindowClosing(object sender, CancelEventArgs e)
        {
        }

        public virtual void CloseDialog()
        {
            this.RaiseRequestDialogClose();
        }

        protected void RaiseRequestDialogClose()
        {
            EventHandler handler = this.RequestDialogClose;
            // With no subscriber the request does nothing.
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
