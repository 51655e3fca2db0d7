// Stand-in for the engine's host window (qw.dll): a plain window in place of the engine's main
// window, showing the start type and the command lines it was given, with the engine's requests
// of the managed side (EngineRequests.cs).
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Threading;
using QuickenInteropNS;
using Form = System.Windows.Forms.Form;
using Label = System.Windows.Forms.Label;

namespace InsideQuicken
{
    public class QuickenHost : HwndHost
    {
        /// <summary>
        /// What the engine was started as: 0 the program, 1 the converter, 2 the validator.
        /// </summary>
        public int hostStartupType;

        private const int GWLP_WNDPROC = -4;

        private readonly string commandLine;

        private Label label;

        public QuickenHost(string commandLine, int startupType)
        {
            this.commandLine = commandLine;
            hostStartupType = startupType;
        }

        /// <summary>
        /// Brings up the engine's UI: its menu state is read and announced, its idle pump starts,
        /// and the partner sign-on settings are put in place when missing.
        /// </summary>
        public void StartupUI()
        {
            label.Text = "Engine stand-in, start type " + hostStartupType + Environment.NewLine + commandLine;
            // Like the engine's, the menu state is announced once the UI has come up, after the
            // window has loaded and its menu listens.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)QMenu.Reload);
            CQWAppManager.Instance().idlePumpStarted = true;
            CQWAppManager.WriteTaxOptimizerIni();
        }

        /// <summary>
        /// The command line of a later launch.
        /// </summary>
        public void SendCommandLineArguments(string arguments)
        {
            label.Text += Environment.NewLine + arguments;
        }

        /// <summary>
        /// Like the engine's, the window is a top-level one: WPF refuses it as a child, and the
        /// host control then moves it into its own panel.
        /// </summary>
        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            var window = new Form { Text = "Quicken" };
            label = new Label { Dock = System.Windows.Forms.DockStyle.Fill };
            window.Controls.Add(label);
            EngineRequests.AddTo(window, label);
            // The engine's DummyMainWndProc (QWMain.dll) hands every message of the hooked window
            // on to the window's own procedure, recorded here before the host control hooks it.
            SetPropW(window.Handle, "QuickenHostWndProc", GetWindowLongPtrW(window.Handle, GWLP_WNDPROC));
            return new HandleRef(this, window.Handle);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            System.Windows.Forms.Control.FromHandle(hwnd.Handle).Dispose();
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowLongPtrW(IntPtr hWnd, int index);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SetPropW(IntPtr hWnd, string name, IntPtr data);
    }
}
