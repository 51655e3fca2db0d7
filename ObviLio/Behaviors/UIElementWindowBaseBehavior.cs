/*
 * Base behavior for an element inside a window that links the element to a Window supplied through
 * AssociatedWindow. When that property changes, it moves a ResizeMode change listener from the old
 * window to the new one and captures the new window's HwndSource. It then sets the element's
 * cursor: Arrow when the window cannot be resized, otherwise the cursor the element had when first
 * checked. SendMessage is exposed for subclasses to send window messages.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Interop;
using System.Windows.Media;
using ObviLio.Helpers;

namespace ObviLio.Behaviors
{
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Behavior")]
    public abstract class UIElementWindowBaseBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty AssociatedWindowProperty = DependencyProperty.Register("AssociatedWindow", typeof(Window), typeof(UIElementWindowBaseBehavior), new PropertyMetadata(null, OnAssociatedWindowPropertyChanged));

        private Cursor _originalCursor;

        /// <summary>
        /// Reassigned whenever AssociatedWindow changes. It is null when the window is not yet
        /// connected to a presentation source.
        /// </summary>
        protected HwndSource HwndSource;

        protected UIElementWindowBaseBehavior()
        {
            NonResizeCursor = Cursors.Arrow;
        }

        public Window AssociatedWindow
        {
            get { return (Window)GetValue(AssociatedWindowProperty); }
            set { SetValue(AssociatedWindowProperty, value); }
        }
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Behavior"), SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        public Cursor NonResizeCursor { get; set; }

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        [SuppressMessage("Microsoft.Security", "CA5122:PInvokesShouldNotBeSafeCriticalFxCopRule")]
        protected static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private static void OnAssociatedWindowPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var visual = e.NewValue as Visual;
            var behavior = sender as UIElementWindowBaseBehavior;

            // The old window's listener is removed first, so a replaced window no longer updates
            // this element's cursor.
            if (e.OldValue != null && behavior != null)
            {
                var oldWindow = e.OldValue as Window;

                if (oldWindow != null)
                {
                    //Uninstall Property Changed
                    DependencyPropertyDescriptor.FromProperty(Window.ResizeModeProperty, typeof(Window)).RemoveValueChanged(oldWindow, behavior.OnWindowResizeModeChanged);
                }
            }
            
            if (visual != null && behavior != null)
            {
                // Inside the callback, AssociatedWindow already returns the new window, so the
                // listener is attached to that window.
                DependencyPropertyDescriptor.FromProperty(Window.ResizeModeProperty, typeof(Window)).AddValueChanged(behavior.AssociatedWindow, behavior.OnWindowResizeModeChanged);
                behavior.HwndSource = PresentationSource.FromVisual(visual) as HwndSource;
                behavior.CheckResizeCursor();
            }
        }

        /// <summary>
        /// This function will check the resize mode of the attached window.
        /// </summary>
        private void CheckResizeCursor()
        {
            if (AssociatedWindow != null && AssociatedObject != null)
            {
                // Recorded once, the first time both the window and the element exist. Example:
                // the element's cursor is SizeWE and the window switches to NoResize, so the
                // cursor becomes Arrow; when the window becomes resizable again, SizeWE comes
                // back.
                if (_originalCursor == null)
                {
                    _originalCursor = AssociatedObject.Cursor;
                }

                AssociatedObject.Cursor = AssociatedWindow.ResizeMode == ResizeMode.NoResize ? Cursors.Arrow : this._originalCursor;
            }
        }

        private void OnWindowResizeModeChanged(object sender, EventArgs eventArgs)
        {
            CheckResizeCursor();
        }
    }
}
