/*
 * Starts the application and shows or hides its main window. The constructor sets up the
 * unhandled-exception handler, configures the IoC container and loads settings. OnStartup then
 * gets the main view model from a keyed container factory and builds MainWindow, creating its
 * handle early so the load helper can decide whether the window should appear. A hidden window is
 * parked off-screen at a tiny size; a visible one has its position, size and state restored from
 * AppSettingsHelper. Known startup ApplicationExceptions are logged and end in a graceful
 * shutdown, and a repeat launch reaches the running window through SignalExternalCommandLineArgs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Interop;
using Intuit.Dalvevik.Map.Factories;
using Intuit.Dalvevik.Map.Helpers;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using ObviLio.Config;
using ObviLio.ExceptionHandler;
using ObviLio.Helpers;
using ObviLio.ViewModels;

namespace ObviLio
{
    [ExcludeFromCodeCoverage]
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Registration key that OnStartup uses to resolve the GenericFactory that builds
        /// MainViewModel.
        /// </summary>
        private const string MAIN_VIEWMODEL_FACTORY_KEY = "MainViewModelFactory";

        public App()
        {
            // The exception handler is set up before container and settings initialization run;
            // OnExit removes it again.
            UnhandledExceptionHandler.Initialize(Current);
            ContainerConfig.ConfigureContainer();

            // Settings load in the constructor, so the placement values OnStartup reads and the
            // IsConfigurationValid check in MainWindow are ready by then.
            AppSettingsHelper.Initialize();
        }

        /// <summary>
        /// OnStartup signals this object once startup has finished, and skips it when it is null.
        /// </summary>
        public SplashScreen SplashScreen
        {
            get;
            set;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            UnhandledExceptionHandler.Uninitialize();
            base.OnExit(e);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            try
            {
                var mainViewModel = IoC.Resolve<GenericFactory<MainViewModel>>(MAIN_VIEWMODEL_FACTORY_KEY).ConstructObject();
                // The window starts neither activated nor in the taskbar; only the visible branch
                // below turns both on.
                MainWindow = new MainWindow
                                 {
                                     DataContext = mainViewModel,
                                     ShowActivated = false,
                                     ShowInTaskbar = false,
                                 };

                NativeClipboardHelper.Init();

                var hostWindow = new WindowInteropHelper(MainWindow);

                //Perform this line before calling AppLoadHelper.ShouldShowMainWindow(), else your flags will not be set up properly.
                hostWindow.EnsureHandle();

                // Hidden mode moves the native window to -100,-100 with a 10 by 10 size, and sets
                // the WPF properties to the same off-screen spot with a 1 by 1 size, so both views
                // of the window agree.
                if (!Program.AppLoadHelper.ShouldShowMainWindow())
                {
                    NativeMethodsHelper.SetWindowPos(hostWindow.Handle, IntPtr.Zero, -100, -100, 10, 10,
                                                     0x0010 | 0x0004);

                    MainWindow.Width = 1;
                    MainWindow.Height = 1;
                    MainWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    MainWindow.Top = -100;
                    MainWindow.Left = -100;
                }
                else
                {
                    MainWindow.ShowActivated = true;
                    MainWindow.ShowInTaskbar = true;
                    // Size and position are reset to NaN (automatic) and then overwritten by saved
                    // values; a saved width or height of 0 or less leaves that dimension
                    // automatic.
                    MainWindow.Width = double.NaN;
                    MainWindow.Height = double.NaN;
                    MainWindow.Left = double.NaN;
                    MainWindow.Top = double.NaN;

                    MainWindow.Left = AppSettingsHelper.App_Window_Left;
                    MainWindow.Top = AppSettingsHelper.App_Window_Top;

                    // An empty saved state is the settings default, so the window is maximized and
                    // that state is recorded.
                    if (string.IsNullOrEmpty(AppSettingsHelper.App_WindowState))
                    {
                        AppSettingsHelper.App_WindowState = WindowState.Maximized.ToString();
                        MainWindow.WindowState = WindowState.Maximized;
                    }
                    MainWindow.MinWidth = AppSettingsHelper.MIN_SCREEN_RESOLUTION_X;
                    MainWindow.MinHeight = AppSettingsHelper.MIN_SCREEN_RESOLUTION_Y;

                    if (AppSettingsHelper.App_Size_Height > 0)
                    {
                        MainWindow.Height = AppSettingsHelper.App_Size_Height;
                    }

                    if (AppSettingsHelper.App_Size_Width > 0)
                    {
                        MainWindow.Width = AppSettingsHelper.App_Size_Width;
                    }

                    // The three checks run in order and a later match wins. If the window starts
                    // Normal with saved "Minimized", the first check sets Normal, the second sets
                    // Minimized, and the third matches neither, so the window opens minimized.
                    // With saved "Maximized", the first check sets Normal and the third sets
                    // Maximized.
                    if (Current.MainWindow.WindowState == WindowState.Normal ||
                        string.Compare(AppSettingsHelper.App_WindowState, WindowState.Normal.ToString()) == 0)
                    {
                        MainWindow.WindowState = WindowState.Normal;
                    }

                    if (Current.MainWindow.WindowState == WindowState.Minimized ||
                        string.Compare(AppSettingsHelper.App_WindowState, WindowState.Minimized.ToString()) == 0)
                    {
                        MainWindow.WindowState = WindowState.Minimized;
                    }

                    if (Current.MainWindow.WindowState == WindowState.Maximized ||
                        string.Compare(AppSettingsHelper.App_WindowState, WindowState.Maximized.ToString()) == 0)
                    {
                        MainWindow.WindowState = WindowState.Maximized;
                    }
                }

                MainWindow.Show();

                // Show runs in both modes; in hidden mode the native handle then gets ShowWindow
                // with command 0.
                if (!Program.AppLoadHelper.ShouldShowMainWindow())
                {
                    NativeMethodsHelper.ShowWindow(hostWindow.Handle, 0);
                }

                // Queued on the dispatcher instead of being called directly, so the splash screen
                // is notified only after the current startup work has returned to the message
                // loop.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (SplashScreen != null)
                    {
                        SplashScreen.LoadCompleted();
                    }
                }));
            }
            catch (ApplicationException ax)
            {
                // Known failures are recognized only by a marker substring in the message. Each
                // one logs a plain info line, then the full exception as an error, then shuts the
                // app down through the handler.
                if (ax.Message.Contains("DeliveryNeedsRestart"))
                {
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport")
                        .LogData(
                            "eDelivery wants us to restart. The following exception, System.ApplicationException: DeliveryNeedsRestart, does not represent an error. Patches at startup are being applied.",
                            logType.logTYPE_INFO);
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport")
                        .LogData(ax.ToString(), logType.logTYPE_ERROR);
                    UnhandledExceptionHandler.ShutdownAppGracefully();
                }
                else if (ax.Message.Contains("UserRejectsLicense"))
                {
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport")
                        .LogData("User Rejected License Aggrement", logType.logTYPE_INFO);
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport")
                        .LogData(ax.ToString(), logType.logTYPE_ERROR);
                    UnhandledExceptionHandler.ShutdownAppGracefully();
                }
                else if (ax.Message.Contains("BuildCacheException"))
                {
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport")
                        .LogData("Form File Scan Failed", logType.logTYPE_INFO);
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport")
                        .LogData(ax.ToString(), logType.logTYPE_ERROR);
                    UnhandledExceptionHandler.ShutdownAppGracefully();
                }
                else if (ax.Message.Contains("ManagedStartupException"))
                {
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport")
                        .LogData("qw.dll Failed to Startup", logType.logTYPE_INFO);
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport")
                        .LogData(ax.ToString(), logType.logTYPE_ERROR);
                    UnhandledExceptionHandler.ShutdownAppGracefully();
                }
                else
                {
                    // Any other ApplicationException is rethrown unchanged; other exception types
                    // are not caught here.
                    throw;
                }
            }
        }

        /// <summary>
        /// With no MainWindow yet, the arguments are dropped, but true is still returned. Otherwise
        /// they are forwarded only when the main window is of type MainWindow.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (MainWindow != null)
            {
                // if this is started with invisible parent window and we're trying activate it
                // using command line arguments it there's an attempt to start again, we have to
                // make it visible
                if (MainWindow.WindowState == WindowState.Minimized)
                {
                    MainWindow.WindowState = WindowState.Normal;
                }

                MainWindow.Activate();

                var mainWindow = MainWindow as MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.SendNewArguments(args);
                }
            }

            // always process the arguments directly
            return true;
        }
    }
}
