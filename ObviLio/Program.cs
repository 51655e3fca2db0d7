using System;
using System.Threading;
using System.Windows.Threading;
using ObviLio.Helpers;

namespace ObviLio
{
    /// <summary>
    /// The program's start: switches, one instance, the splash screen on its own thread, then the
    /// application.
    /// </summary>
    public static class Program
    {
        private const string SingleInstanceId = "ObviLio";

        public static AppLoadHelper AppLoadHelper { get; private set; }

        [STAThread]
        private static void Main(string[] args)
        {
            AppLoadHelper = new AppLoadHelper();
            AppLoadHelper.ParseCommandLineArguments(args);

            // A later start hands its arguments to the first one and ends here.
            if (!SingleInstance<App>.InitializeAsFirstInstance(SingleInstanceId))
            {
                return;
            }

            try
            {
                SplashScreen splash = ShowSplashScreen();
                var app = new App();
                app.SplashScreen = splash;
                app.InitializeComponent();
                app.Run();
            }
            finally
            {
                SingleInstance<App>.Cleanup();
            }
        }

        /// <summary>
        /// The splash runs its own dispatcher on a background STA thread until LoadCompleted ends
        /// it; a start that fails before that does not wait for it.
        /// </summary>
        private static SplashScreen ShowSplashScreen()
        {
            if (!AppLoadHelper.ShouldShowSplashScreen())
            {
                return null;
            }

            SplashScreen splash = null;
            var shown = new ManualResetEvent(false);
            var splashThread = new Thread(() =>
            {
                splash = new SplashScreen();
                splash.Show();
                shown.Set();
                Dispatcher.Run();
            });
            splashThread.SetApartmentState(ApartmentState.STA);
            splashThread.IsBackground = true;
            splashThread.Start();
            shown.WaitOne();
            return splash;
        }
    }
}
