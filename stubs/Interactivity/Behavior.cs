// Stand-in for System.Windows.Interactivity: behaviors and the actions triggers run.
using System.Windows.Input;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// What behaviors, triggers and actions share: the element they are attached to, and the
    /// hooks run when they are attached and detached.
    /// </summary>
    public abstract class AttachedObject : Freezable, IAttachedObject
    {
        protected DependencyObject AssociatedObject { get; private set; }

        DependencyObject IAttachedObject.AssociatedObject
        {
            get { return AssociatedObject; }
        }

        /// <summary>
        /// Unlike the real library, this stub never checks the element's type or a repeat attach; a
        /// wrong type fails only as a cast when Behavior&lt;T&gt; reads AssociatedObject.
        /// </summary>
        public virtual void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public virtual void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class Behavior : AttachedObject
    {
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }

    public abstract class TriggerAction : AttachedObject
    {
        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }

    /// <summary>
    /// Runs its command with the trigger's event arguments, when the command can run.
    /// </summary>
    public sealed class InvokeCommandAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(InvokeCommandAction), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// The real action passes CommandParameter when set; this stub always passes the trigger's
        /// argument.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            if (Command != null && Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }
    }
}
