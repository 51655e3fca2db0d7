using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ObviLio
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
 
            string sPath = QuickenInteropNS.CQWAppManager.Instance().GetSplashScreenPath();
            if (File.Exists(sPath))
            {
                // The image appears only when the file exists; a missing file leaves the window
                // blank, not throwing.
                this.splashImage.Source = new BitmapImage(new Uri(sPath));
            }
        }

        /// <summary>
        /// Stopping the dispatcher ends this window's message loop, so it must own its thread.
        /// </summary>
        public void LoadCompleted()
        { 
            // Close the splash screen by shutting down the dispatcher it runs on
            this.Dispatcher.InvokeShutdown();
        }
    }
}
