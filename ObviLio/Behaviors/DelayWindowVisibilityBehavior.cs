/*
 * Shows the associated window only after a host control reports a non-zero handle. The
 * LoadingElement change callback moves a value-changed listener on the host control's handle
 * property from the old control to the new one. When the handle becomes non-zero and the app load
 * helper allows the main window to show, a pool thread waits and then posts the sizing and showing
 * work back to the dispatcher. At the end, the minimum window size is taken from the settings
 * helper.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Interactivity;
using ObviLio.Controls;

namespace ObviLio.Behaviors
{
    [ExcludeFromCodeCoverage]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Behavior")]
    public class DelayWindowVisibilityBehavior : Behavior<Window>
    {
        private const string LOADING_ELEMENT_PROPERTY_NAME = "LoadingElement";
        /// <summary>
        /// The wait runs on a thread-pool thread, so the UI thread keeps pumping messages during
        /// the delay.
        /// </summary>
        private const int VISIBILITY_DELAY_TIME = 750; //milliseconds
        /// <summary>
        /// The change callback rewires the handle listener whenever the loading element is
        /// replaced.
        /// </summary>
        public static readonly DependencyProperty LoadingElementProperty = DependencyProperty.Register(LOADING_ELEMENT_PROPERTY_NAME, typeof(QuickenHostControl), typeof(DelayWindowVisibilityBehavior), new PropertyMetadata(null, OnLoadingElementPropertyValueChanged));

        public DelayWindowVisibilityBehavior()
        {
            // Applied as the window's state when it is finally shown. The default is Maximized.
            InitialVisibility = WindowState.Maximized;
        }

        public QuickenHostControl LoadingElement
        {
            get { return (QuickenHostControl)GetValue(LoadingElementProperty); }
            set { SetValue(LoadingElementProperty, value); }
        }

        public WindowState InitialVisibility { get; set; }

        private static void OnLoadingElementPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as DelayWindowVisibilityBehavior;

            if (behavior == null)
            {
                return;
            }
            
            //Uninstall from Old Value
            var oldValue = e.OldValue as QuickenHostControl;
            // The listener is removed from a replaced control so that control can no longer
            // trigger a show.
            if (oldValue != null)
            {
                var descriptor = DependencyPropertyDescriptor.FromProperty(QuickenHostControl.QuickenHostHandleProperty, typeof(QuickenHostControl));
                descriptor.RemoveValueChanged(oldValue, behavior.OnQuickenHostHandlePropertyChanged);   
            }

            //Install on New Value
            var newValue = e.NewValue as QuickenHostControl;
            if (newValue != null)
            {
                var descriptor = DependencyPropertyDescriptor.FromProperty(QuickenHostControl.QuickenHostHandleProperty, typeof(QuickenHostControl));
                descriptor.AddValueChanged(newValue, behavior.OnQuickenHostHandlePropertyChanged);   
            }
        }

        private void OnQuickenHostHandlePropertyChanged(object sender, EventArgs eventArgs)
        {
            // A zero handle is ignored. Each later change to a non-zero handle that passes the
            // check queues another delayed show.
            if (LoadingElement.QuickenHostHandle != IntPtr.Zero && Program.AppLoadHelper.ShouldShowMainWindow())
            {
                ThreadPool.QueueUserWorkItem(x =>
                {
                    Thread.Sleep(VISIBILITY_DELAY_TIME);
                    // Window members must be set on the dispatcher thread, so the work is posted
                    // back from the pool thread.
                    Dispatcher.BeginInvoke(new Action(() =>
                                                                {
                                                                    AssociatedObject.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                                    AssociatedObject.ShowActivated = true;
                                                                    AssociatedObject.ShowInTaskbar = true;
                                                                    // NaN clears any explicit width and height, leaving
                                                                    // size to the window state and layout.
                                                                    AssociatedObject.Width = Double.NaN;
                                                                    AssociatedObject.Height = Double.NaN;
                                                                    AssociatedObject.WindowState = InitialVisibility;
                                                                    AssociatedObject.Show();
                                                                    // The minimums are set after Show. When the settings
                                                                    // could not be read, AppSettingsHelper supplies 800
                                                                    // by 600.
                                                                    AssociatedObject.MinWidth = AppSettingsHelper.MIN_SCREEN_RESOLUTION_X;
                                                                    AssociatedObject.MinHeight = AppSettingsHelper.MIN_SCREEN_RESOLUTION_Y;
                                                                }));
                });
            }
        }
    }
}
