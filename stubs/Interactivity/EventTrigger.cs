// Stand-in for System.Windows.Interactivity: triggers, which run their actions on an event.
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    [ContentProperty("Actions")]
    public abstract class TriggerBase : AttachedObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(TriggerActionCollection), typeof(TriggerBase), null);

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        protected TriggerBase()
        {
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions
        {
            get { return (TriggerActionCollection)GetValue(ActionsProperty); }
        }

        public override void Attach(DependencyObject dependencyObject)
        {
            Actions.Attach(dependencyObject);
            base.Attach(dependencyObject);
        }

        public override void Detach()
        {
            base.Detach();
            Actions.Detach();
        }

        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }
    }

    /// <summary>
    /// Runs its actions when the named event of SourceObject (else the associated element) is
    /// raised.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register(
            "SourceObject", typeof(object), typeof(EventTrigger), new PropertyMetadata(OnSourceObjectChanged));

        private static readonly MethodInfo OnEventMethod =
            typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.Instance | BindingFlags.NonPublic);

        private object hookedSource;

        private EventInfo hookedEvent;

        private Delegate handler;

        /// <summary>
        /// In this stub EventName is a plain property with no default, so while it is null no event
        /// is hooked, and a later change is not picked up; in the library EventName is a dependency
        /// property that defaults to Loaded.
        /// </summary>
        public string EventName { get; set; }

        public object SourceObject
        {
            get { return GetValue(SourceObjectProperty); }
            set { SetValue(SourceObjectProperty, value); }
        }

        protected override void OnAttached()
        {
            HookSource();
        }

        protected override void OnDetaching()
        {
            UnhookSource();
        }

        private static void OnSourceObjectChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (EventTrigger)obj;
            if (trigger.AssociatedObject != null)
            {
                trigger.UnhookSource();
                trigger.HookSource();
            }
        }

        private void HookSource()
        {
            hookedSource = SourceObject ?? AssociatedObject;
            hookedEvent = hookedSource == null || EventName == null ? null : hookedSource.GetType().GetEvent(EventName);
            if (hookedEvent == null)
            {
                return;
            }

            handler = Delegate.CreateDelegate(hookedEvent.EventHandlerType, this, OnEventMethod);
            hookedEvent.AddEventHandler(hookedSource, handler);
        }

        private void UnhookSource()
        {
            if (hookedEvent != null)
            {
                hookedEvent.RemoveEventHandler(hookedSource, handler);
            }
            hookedEvent = null;
            hookedSource = null;
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            InvokeActions(eventArgs);
        }
    }
}
