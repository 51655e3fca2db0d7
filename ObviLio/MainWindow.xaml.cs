/*
 * Shell window that hosts a Quicken native window and relays Win32 traffic to it. Once loaded, it
 * hooks its own message procedure and tracks the host's handle through a property-change
 * subscription on hostControl. Selected messages are posted or sent on to that handle. The handle
 * sits in a static field that stays IntPtr.Zero until the host reports one, so forwarding before
 * then targets IntPtr.Zero. Closing saves placement to AppSettingsHelper when the window is
 * visible and configuration is valid, and OnMainWindowClosing asks Quicken to shut down, which can
 * cancel the close. Submenu open and close events are relayed to MenuItemViewModel commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using InsideQuicken;
using QuickenInteropNS;
using ObviLio.Controls;
using ObviLio.Helpers;
using ObviLio.ViewModels;

namespace ObviLio
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static, so the value is shared by every MainWindow instance; it is IntPtr.Zero until
        /// OnQuickenHostHandleChanged runs.
        /// </summary>
        private static IntPtr _hostHandle;

        /// <summary>
        /// Returned for every message this window does not answer itself.
        /// </summary>
        private static readonly IntPtr DefaultMessageResponse = IntPtr.Zero;

        /// <summary>
        /// RegisterWindowMessage gives the same ID for the same string in every process of the
        /// session, so other programs can send these messages. The IDs are only known at runtime,
        /// which is why they are compared after the switch instead of used as case labels.
        /// </summary>
        private static readonly int QwGetStateMessage = NativeMethodsHelper.RegisterWindowMessage("QW_MSG_GETSTATE");

        private static readonly int QwAppLinkMessage = NativeMethodsHelper.RegisterWindowMessage("QW_MSG_APPLINK");

        private static readonly int QwReadTombMessage = NativeMethodsHelper.RegisterWindowMessage("QW_MSG_READTOMB");

        /// <summary>
        /// Makes sure the WM_GETOBJECT menu collapse happens at most once per window.
        /// </summary>
        private bool iHaveTakenCareOfAccessibility;

        public MainWindow()
        {
            InitializeComponent();
            Loaded += OnMainWindowLoaded;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Placement is saved only for a visible session with valid configuration, so hidden
            // mode never stores its off-screen position.
            if (Program.AppLoadHelper.ShouldShowMainWindow() && AppSettingsHelper.IsConfigurationValid)
            {
                // When minimized, the size is recorded only if the last saved state was Normal,
                // and a saved Maximized state is kept.
                if (WindowState == WindowState.Minimized)
                {
                    if (AppSettingsHelper.App_WindowState == Convert.ToString(WindowState.Normal))
                    {
                        AppSettingsHelper.App_Size_Width = ActualWidth;
                        AppSettingsHelper.App_Size_Height = ActualHeight;
                    }

                    if (AppSettingsHelper.App_WindowState == Convert.ToString(WindowState.Maximized))
                    {
                        AppSettingsHelper.App_WindowState = Convert.ToString(WindowState.Maximized);
                    }
                }

                if (WindowState == WindowState.Maximized)
                {
                    AppSettingsHelper.App_WindowState = Convert.ToString(WindowState.Maximized);
                }

                if (WindowState == WindowState.Normal)
                {
                    AppSettingsHelper.App_Size_Width = ActualWidth;
                    AppSettingsHelper.App_Size_Height = ActualHeight;
                    AppSettingsHelper.App_WindowState = Convert.ToString(WindowState.Normal);
                }

                // Left and Top are saved in every state, and Save then writes all the values
                // together.
                AppSettingsHelper.App_Window_Left = Left;
                AppSettingsHelper.App_Window_Top = Top;
                AppSettingsHelper.Save();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// App.SignalExternalCommandLineArgs calls this to pass a repeat launch's arguments to the
        /// hosted control.
        /// </summary>
        public void SendNewArguments(IList<string> args)
        {
            hostControl.SendArguments(args);
        }

        [STAThread]
        private void OnMainWindowLoaded(object sender, RoutedEventArgs e)
        {
            // By the time Loaded fires the window has an HwndSource, and the hook routes every
            // Win32 message of this window through HandleHwndSourceMessages.
            var mainWindowSource = PresentationSource.FromVisual(this) as HwndSource;
            if (mainWindowSource != null)
            {
                mainWindowSource.AddHook(HandleHwndSourceMessages);
            }

            // Keeps _hostHandle in step with QuickenHostHandleProperty on hostControl for as long
            // as the subscription lasts.
            DependencyPropertyDescriptor.FromProperty(QuickenHostControl.QuickenHostHandleProperty,
                                                      typeof(QuickenHostControl))
                                        .AddValueChanged(hostControl, OnQuickenHostHandleChanged);


            // With invalid configuration, the modal loop flag is raised around the blocking
            // MessageBox and the app then shuts down.
            if (!AppSettingsHelper.IsConfigurationValid)
            {
                var appManager = new CQWAppManager();
                appManager.SetModalLoop(true);

                MessageBox.Show(Application.Current.MainWindow,
                                "Quicken encountered a problem while starting and needs to close.\nPlease restart Quicken.",
                                "Quicken", MessageBoxButton.OK, MessageBoxImage.Hand);

                appManager.SetModalLoop(false);
                Application.Current.Shutdown();
            }

            // Moves keyboard focus to the next focusable element.
            MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Submenu events bubble up through the parent items, so only the item's own one runs its
        /// loader.
        /// </summary>
        private void OnMenuItemSubmenuOpened(object sender, RoutedEventArgs e)
        {
            var menuItem = ((FrameworkElement)sender).DataContext as MenuItemViewModel;
            if (e.OriginalSource == sender && menuItem != null)
            {
                menuItem.MenuDelegateCommand.Execute(null);
            }
        }

        /// <summary>
        /// Uses the same source filter as the opened handler, then runs SubmenuDelegateCommand,
        /// which calls the item's SubmenuClosedDelegate.
        /// </summary>
        private void OnMenuItemSubmenuClosed(object sender, RoutedEventArgs e)
        {
            var menuItem = ((FrameworkElement)sender).DataContext as MenuItemViewModel;
            if (e.OriginalSource == sender && menuItem != null)
            {
                menuItem.SubmenuDelegateCommand.Execute(null);
            }
        }

        private void OnQuickenHostHandleChanged(object sender, EventArgs eventArgs)
        {
            _hostHandle = hostControl.QuickenHostHandle;
        }

        /// <summary>
        /// Only the three registered messages are marked handled, and they return the host's reply.
        /// The switch cases forward without setting handled, so WPF still processes those messages
        /// and DefaultMessageResponse is returned.
        /// </summary>
        private IntPtr HandleHwndSourceMessages(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // PostMessage queues the message and returns at once, so no reply from the host
                // comes back.
                case 1974:
                    {
                        NativeMethodsHelper.PostMessage(_hostHandle, Convert.ToUInt32(msg), wParam, lParam);
                        break;
                    }
                // WM_COPYDATA has to be sent synchronously because its data is valid only for the
                // duration of the call.
                case 74: // WM_COPYDATA
                    {
                        NativeMethodsHelper.SendMessage(_hostHandle, Convert.ToUInt32(msg), wParam, lParam);
                        break;
                    }
                case 1998:
                    {
                        NativeMethodsHelper.PostMessage(_hostHandle, Convert.ToUInt32(msg), wParam, lParam);
                        break;
                    }
                // Posting is deferred through the dispatcher, so it happens after this message has
                // been handled.
                case 28: // WM_ACTIVATEAPP
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                                               {
                                                                                   NativeMethodsHelper.PostMessage(
                                                                                       _hostHandle,
                                                                                       Convert.ToUInt32(msg),
                                                                                       wParam, lParam);
                                                                               }));
                        break;
                    }
                case 10: // WM_ENABLE
                    {
                        // Re-enables the host on every WM_ENABLE, whatever wParam says.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                                               {
                                                                                   NativeMethodsHelper.EnableWindow(
                                                                                       _hostHandle, true);
                                                                               }));
                        break;
                    }
                case 61: // WM_GETOBJECT
                    {
                        // The lParam is compared as an unsigned 32-bit value. The first matching
                        // request collapses the menu through the view model, and later requests
                        // change nothing.
                        if ((uint)(int)lParam == 0xFFFFFFFC &&
                            !iHaveTakenCareOfAccessibility)
                        {
                            iHaveTakenCareOfAccessibility = true;
                            ((MainViewModel)DataContext).IsMenuVisible = Visibility.Collapsed;
                        }
                        break;
                    }
            }

            if (msg == QwGetStateMessage ||
                msg == QwAppLinkMessage ||
                msg == QwReadTombMessage)
            {
                IntPtr result = NativeMethodsHelper.SendMessage(_hostHandle, Convert.ToUInt32(msg), wParam, lParam);
                handled = true;
                return result;
            }

            return DefaultMessageResponse;
        }

        private void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            // With no host handle there is no Quicken to ask; otherwise a false from
            // DoShutdownQuicken cancels the close.
            if (_hostHandle != IntPtr.Zero)
            {
                e.Cancel = !CQWAppManager.Instance().DoShutdownQuicken(false);
            }

            // Teardown order: set the CEF loop stop flag, call ShowWindow with command 0 on this
            // window's handle, close Quicken's main window, and run CEFShutdown only when the US
            // country check passes.
            if (!e.Cancel)
            {
                QuickenHostControl.StopRunningCefMessageLoop = true;
                NativeMethodsHelper.ShowWindow(new WindowInteropHelper(this).Handle, 0);

                CQWAppManager.Instance().CloseQuickenMainWindow();

                if (new QMenu().Country_US())
                {
                    CQWAppManager.Instance().CEFShutdown();
                }
            }
        }
    }
}
