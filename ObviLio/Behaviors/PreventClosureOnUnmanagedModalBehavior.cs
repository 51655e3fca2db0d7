/*
 * Installs global WinEvent hooks for foreground changes and minimize start and end, posting the
 * installation to the dispatcher after attach. The static hook callbacks compare each event's
 * window with the main window handle, captured at SourceInitialized, and with the host handle,
 * copied from the QuickenHostHandle property. Both callbacks do nothing until a host handle is
 * set. Size, location, activation and state events record the last non-minimized state and
 * placement. Handles, remembered windows and state are held in static fields, so every instance
 * shares them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Interop;
using QuickenInteropNS;
using ObviLio.Helpers;

namespace ObviLio.Behaviors
{
    /// <summary>
    /// Hooks the system foreground and minimize events for the main window. While the main
    /// window is minimized, the visible popup windows owned by the unmanaged host are hidden,
    /// and they are shown again when it is restored. Focus is returned to the main window when
    /// a child of it retains the real focus, and the window state is recorded in the settings.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PreventClosureOnUnmanagedModalBehavior : Behavior<Window>
    {
        /// <summary>
        /// Registered in the static constructor. Its change callback copies each new value into the
        /// static _hostHandle that the hook callbacks read.
        /// </summary>
        public static readonly DependencyProperty QuickenHostHandleProperty;
        private const string QUICKEN_HOST_HANDLE_PROPERTY_NAME = "QuickenHostHandle";

        /// <summary>
        /// Gets or sets the quicken host handle.
        /// </summary>
        /// <value>
        /// The quicken host handle.
        /// </value>
        public IntPtr QuickenHostHandle
        {
            get { return (IntPtr)GetValue(QuickenHostHandleProperty); }
            set { SetValue(QuickenHostHandleProperty, value); }
        }

        static PreventClosureOnUnmanagedModalBehavior()
        {
            QuickenHostHandleProperty = DependencyProperty.Register(QUICKEN_HOST_HANDLE_PROPERTY_NAME, typeof(IntPtr), typeof(PreventClosureOnUnmanagedModalBehavior), new PropertyMetadata(new IntPtr(), PropertyChangedCallback));
            // The delegates are kept in static readonly fields so they stay rooted while native
            // hooks can call them. Otherwise the garbage collector could reclaim a delegate that
            // unmanaged code still calls.
            WindowProcEventDelegate = OnWindowProcEventFired;
            MinimizeEventDelegate = OnMinimizeEventFired;
            _hostHandle = IntPtr.Zero;
            // GetWindowPlacement requires length to hold the structure size before the call.
            _previousPlacement = new NativeMethodsHelper.WindowPlacement { length = Marshal.SizeOf(typeof(NativeMethodsHelper.WindowPlacement)) };
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Seeds the state that is saved on minimize start, in case no size or state event has
            // recorded one yet.
            _previousWindowState = AssociatedObject.WindowState;

            AssociatedObject.SourceInitialized += OnWindowSourceInitialized;
            AssociatedObject.StateChanged += OnAssociatedObjectStateChanged;
            AssociatedObject.SizeChanged += OnAssociatedObjectSizeChanged;
            AssociatedObject.LocationChanged += OnAssociatedObjectLocationChanged;
            AssociatedObject.Activated += OnAssociatedObjectActivated;

            // Posted to the dispatcher so the hooks are installed on the UI thread after
            // OnAttached returns.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(BuildWindowHook));

            _hiddenOwnedWindows = new List<IntPtr>();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Each hook is removed only if it was installed. A detach before BuildWindowHook runs
            // leaves both handles zero.
            if (_foregroundEventHook != IntPtr.Zero)
            {
                NativeMethodsHelper.UnhookWinEvent(_foregroundEventHook);
            }
            if (_minimizeEventHook != IntPtr.Zero)
            {
                NativeMethodsHelper.UnhookWinEvent(_minimizeEventHook);
            }

            AssociatedObject.SourceInitialized -= OnWindowSourceInitialized;
            AssociatedObject.StateChanged -= OnAssociatedObjectStateChanged;
            AssociatedObject.SizeChanged -= OnAssociatedObjectSizeChanged;
            AssociatedObject.LocationChanged -= OnAssociatedObjectLocationChanged;
            AssociatedObject.Activated -= OnAssociatedObjectActivated;
        }

        private void OnAssociatedObjectActivated(object sender, EventArgs e)
        {
            CaptureWindowSizeAndState();
        }

        private static void PropertyChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var behavior = obj as PreventClosureOnUnmanagedModalBehavior;
            if (behavior != null)
            {
                // The field is static, so the last value set on any instance is used by every hook
                // callback.
                _hostHandle = (IntPtr)e.NewValue;
            }
        }

        private static void OnMinimizeEventFired(IntPtr hWinEventHook, uint eventType, IntPtr hWnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            // The hook reports minimize events for all windows; only events for the main window
            // get past this check.
            if (Application.Current == null || Application.Current.MainWindow == null || _hostHandle == IntPtr.Zero || hWnd != _mainWindowHandle)
            {
                return;
            }

            if (eventType == NativeMethodsHelper.EVENT_SYSTEM_MINIMIZESTART)
            {
                // Saves the last non-minimized state rather than Minimized, so the stored state is
                // the one the window should reopen in.
                AppSettingsHelper.App_WindowState = Convert.ToString(_previousWindowState);

                var hostChildren = NativeMethodsHelper.GetTopLevelChildren(_hostHandle, NativeMethodsHelper.WS_THICKFRAME, "");
                var hostVisibleChildren = NativeMethodsHelper.GetTopLevelChildren(_hostHandle, NativeMethodsHelper.WS_VISIBLE, "");
                // Only children that are both thick-framed and visible are kept. A hidden popup is
                // not recorded, so restoring does not make it appear.
                var children = hostChildren.Intersect(hostVisibleChildren);

                foreach (var child in children)
                {
                    _hiddenOwnedWindows.Add(child);
                    NativeMethodsHelper.ShowWindow(child, 0);
                }
                NativeMethodsHelper.ShowWindow(_mainWindowHandle, 6);
            }
            else if (eventType == NativeMethodsHelper.EVENT_SYSTEM_MINIMIZEEND)
            {
                NativeMethodsHelper.ShowWindow(_mainWindowHandle, NativeMethodsHelper.SW_SHOW);
                // Windows are shown again in the reverse of the order they were hidden. The list
                // is then cleared, so the next minimize starts empty.
                foreach (var child in _hiddenOwnedWindows.Reverse())
                {
                    NativeMethodsHelper.ShowWindow(child, 1);
                }
                _hiddenOwnedWindows.Clear();
            }

        }

        private static void OnWindowProcEventFired(IntPtr hWinEventHook, uint eventType, IntPtr hWnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            // Ancestor flag 3u (root owner) is applied to the foreground window. The result is
            // compared with the main window handle below.
            var focusedParent = NativeMethodsHelper.GetAncestor(hWnd, 3u);

			if (Application.Current == null || Application.Current.MainWindow == null || _hostHandle == IntPtr.Zero)
			{
				return;
			}

			var mainWindowState = Application.Current.MainWindow.WindowState;
            // Example: if this held the main handle, it becomes zero and the focus restore below
            // is skipped for this event. Any other value, including zero, is replaced by this
            // event's root owner.
            _previousFocusedWindow = _previousFocusedWindow == _mainWindowHandle ? IntPtr.Zero : focusedParent;

            IntPtr ultimateParent = NativeMethodsHelper.GetUltimateParent(hWnd);
            // A foreground window under the main window, other than the main window and the host,
            // is recorded as the last active popup.
            if (ultimateParent == _mainWindowHandle && hWnd != _mainWindowHandle && hWnd != _hostHandle)
            {
                // Store the last active modeless dialog, so that when it is closed we can make it active instead of
                // main window.
                CQWAppManager.Instance().SetLastActivePopup(hWnd);
            }
            // Focus is restored only when a window other than the main window comes to the
            // foreground, its root owner is the main window, and the main window is not minimized.
            if (_previousFocusedWindow != IntPtr.Zero && hWnd != _mainWindowHandle && focusedParent == _mainWindowHandle && mainWindowState != WindowState.Minimized)
            {
                var justClickedMainWindow = Application.Current.MainWindow.IsFocused;
                // The restore runs when the WPF main window reports focus or when the host window
                // is the current foreground window.
                if (justClickedMainWindow || NativeMethodsHelper.GetForegroundWindow() == _hostHandle)
                {
                    //window has just been focused, but has lost its real focus (focus is being retained by a child of the main window)
                    //restore the focus
                    _previousFocusedWindow = IntPtr.Zero;
                    NativeMethodsHelper.SetForegroundWindow(_mainWindowHandle);
                }
            }
        }

        private void OnWindowSourceInitialized(object sender, EventArgs e)
        {
            // Until the source is initialized this handle is zero, and the hook callbacks compare
            // event windows against zero.
            _mainWindowHandle = new WindowInteropHelper(AssociatedObject).Handle;
        }

        private void BuildWindowHook()
        {
            // Passing zero for the process and thread makes each hook receive its events from
            // every process on the desktop.
            _foregroundEventHook = NativeMethodsHelper.SetWinEventHook(NativeMethodsHelper.EVENT_SYSTEM_FOREGROUND, NativeMethodsHelper.EVENT_SYSTEM_FOREGROUND, IntPtr.Zero, WindowProcEventDelegate, 0, 0, 0);
            _minimizeEventHook = NativeMethodsHelper.SetWinEventHook(NativeMethodsHelper.EVENT_SYSTEM_MINIMIZESTART, NativeMethodsHelper.EVENT_SYSTEM_MINIMIZEEND, IntPtr.Zero, MinimizeEventDelegate, 0, 0, 0);
        }

        private void OnAssociatedObjectSizeChanged(object sender, SizeChangedEventArgs e)
        {
            CaptureWindowSizeAndState();
        }

        private void OnAssociatedObjectStateChanged(object sender, EventArgs e)
        {
            CaptureWindowSizeAndState();
            // _previousWindowState was just updated only if the new state is not minimized.
            // Minimizing therefore saves the state the window had before.
            AppSettingsHelper.App_WindowState = Convert.ToString(_previousWindowState);
        }

        private void OnAssociatedObjectLocationChanged(object sender, EventArgs e)
        {
            CaptureWindowSizeAndState();
        }

        private void CaptureWindowSizeAndState()
        {
            // Minimized states are skipped, so the saved state and placement describe the window
            // as it last appeared on screen.
            if (AssociatedObject.WindowState != WindowState.Minimized)
            {
                _previousWindowState = AssociatedObject.WindowState;
                NativeMethodsHelper.GetWindowPlacement(_mainWindowHandle, ref _previousPlacement);
            }
        }

        private static readonly NativeMethodsHelper.WinEventDelegate WindowProcEventDelegate;
        private static readonly NativeMethodsHelper.WinEventDelegate MinimizeEventDelegate;
        private static IntPtr _hostHandle;
        private static WindowState _previousWindowState;
        private static IntPtr _mainWindowHandle;
        private static NativeMethodsHelper.WindowPlacement _previousPlacement;

        private IntPtr _foregroundEventHook;
        private IntPtr _minimizeEventHook;
        private static IntPtr _previousFocusedWindow;
        /// <summary>
        /// Allocated again on each attach and shared statically with the minimize callback.
        /// </summary>
        private static IList<IntPtr> _hiddenOwnedWindows;
    }
}
