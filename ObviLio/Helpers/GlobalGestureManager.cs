using System;
using System.Collections.Generic;
using InsideQuicken;
using ObviLio.Extensions;
using ObviLio.ViewModels;

namespace ObviLio.Helpers
{
    /// <summary>
    /// Holds the window-wide shortcuts: the menu's and those the added callbacks generate.
    /// </summary>
    public class GlobalGestureManager
    {
        private readonly QMenu _qMenu;
        private readonly IList<Action> _additionalGestureCallbacks = new List<Action>();

        public GlobalGestureManager(QMenu qMenu)
        {
            _qMenu = qMenu;
            Gestures = new ObservableCollectionExt<IInputGestureViewModel>();
        }

        public event EventHandler GesturesChanged;

        public ObservableCollectionExt<IInputGestureViewModel> Gestures { get; private set; }

        public void AddAdditionalGestureGenerationCallback(Action additionalGestureCallback)
        {
            _additionalGestureCallbacks.Add(additionalGestureCallback);
        }

        /// <summary>
        /// Runs the callbacks, which add to Gestures (nothing is cleared), then tells listeners.
        /// </summary>
        public void BuildGestures()
        {
            foreach (var gestureCallback in _additionalGestureCallbacks)
            {
                gestureCallback();
            }

            var handler = GesturesChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
