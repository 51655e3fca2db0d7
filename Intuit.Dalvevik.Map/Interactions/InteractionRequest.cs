using System;

namespace Intuit.Dalvevik.Map.Interactions
{
    /// <summary>
    /// The context of a raised interaction and the call to make once the view is done with it.
    /// </summary>
    public class InteractionRequestedEventArgs<T> : EventArgs
    {
        public InteractionRequestedEventArgs(T context, Action callback)
        {
            this.Context = context;
            this.Callback = callback;
        }

        public T Context { get; private set; }

        public Action Callback { get; private set; }
    }

    /// <summary>
    /// Lets a view model ask its view to show an interaction (a dialog) for a context object; the
    /// view raises the callback with the context when the interaction ends.
    /// </summary>
    public class InteractionRequest<T>
    {
        public event EventHandler<InteractionRequestedEventArgs<T>> Raised;

        public void Raise(T context, Action<T> callback)
        {
            EventHandler<InteractionRequestedEventArgs<T>> handler = this.Raised;
            if (handler != null)
            {
                handler(this, new InteractionRequestedEventArgs<T>(context, () => { if (callback != null) callback(context); }));
            }
        }
    }
}
