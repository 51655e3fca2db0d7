/*
 * Closes dialogs that were opened through dialog trigger actions on a window. On attach, the
 * behavior caches the window's interaction trigger collection and sets CloseDialogsCommand to a
 * command that runs CloseDialogs, so a bound view model can invoke it. CloseDialogs walks those
 * triggers, optionally limited to one trigger type, and asks each dialog's view model to close
 * unless that view model reports a feature in progress.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using Intuit.Dalvevik.Map.Triggers;
using Intuit.Dalvevik.Quicken.Interface.Commanding;

namespace ObviLio.Behaviors
{
    public class CloseTriggerDialogsBehavior : Behavior<Window>
    {
        #region fields

        /// <summary>
        /// Null until OnAttached assigns the command that calls CloseDialogs.
        /// </summary>
        public static readonly DependencyProperty CloseDialogsCommandProperty =
            DependencyProperty.Register(
                "CloseDialogsCommand", typeof(ICommand), typeof(CloseTriggerDialogsBehavior),
                new UIPropertyMetadata(null)
                );

        /// <summary>
        /// When null, every trigger is searched. Otherwise only triggers whose runtime type equals
        /// this type exactly are searched, so subclasses of it are skipped.
        /// </summary>
        public static readonly DependencyProperty TriggerTypeProperty =
            DependencyProperty.Register(
                "TriggerType", typeof(Type), typeof(CloseTriggerDialogsBehavior),
                new UIPropertyMetadata(null)
                );

        #endregion

        #region properties

        public ICommand CloseDialogsCommand
        {
            get { return (ICommand)GetValue(CloseDialogsCommandProperty); }
            set { SetValue(CloseDialogsCommandProperty, value); }
        }

        public Type TriggerType
        {
            get { return (Type)GetValue(TriggerTypeProperty); }
            set { SetValue(TriggerTypeProperty, value); }
        }

        public System.Windows.Interactivity.TriggerCollection Triggers { get; private set; }

        #endregion

        protected override void OnAttached()
        {
            base.OnAttached();

            // CloseDialogs enumerates this cached collection, so it must only be called after the
            // behavior has been attached.
            Triggers = Interaction.GetTriggers(AssociatedObject);

            CloseDialogsCommand = new DelegateCommand(OnCloseDialogsCommandExecuted);
        }

        private void OnCloseDialogsCommandExecuted()
        {
            CloseDialogs();
        }

        public void CloseDialogs()
        {
            foreach (System.Windows.Interactivity.TriggerBase trigger in Triggers)
            {
                if (TriggerType != null && trigger.GetType() != TriggerType)
                {
                    continue;
                }

                // Only the actions that are dialog triggers are kept; the trigger's other actions
                // are ignored.
                var dialogTriggers = from action in trigger.Actions where action is DialogTrigger select action;

                foreach (var dialogTrigger in dialogTriggers)
                {
                    var trig = dialogTrigger as DialogTrigger;
                    // Actions with no view model are skipped. A dialog whose view model reports a
                    // feature in progress stays open.
                    if (trig != null && trig.ViewModel != null && !trig.ViewModel.FeatureInProgress)
                    {
                        trig.ViewModel.CloseDialog();
                    }
                }
            }
        }
    }
}
