// Stand-in for the engine calls of the shell (ObviLio): it keeps what it is told; dimming acts on
// the window as the engine's lightbox does (layered and disabled).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Intuit.Dalvevik.Quicken.Interface.App;
using ObviLio.Helpers;
using TurboTaxImport;

namespace QuickenInteropNS
{
    public partial class CQWAppManager
    {
        private const uint LWA_ALPHA = 0x2;

        /// <summary>
        /// One flag for the process: the shell sets it on new instances and on Instance() alike.
        /// </summary>
        public static bool ModalLoop { get; private set; }

        public bool ShutdownDone { get; private set; }

        public IntPtr LastActivePopup { get; private set; }

        /// <summary>
        /// The tax-return values imported into the data file.
        /// </summary>
        public List<TurboTaxImportedData> ImportedTaxData { get; } = new List<TurboTaxImportedData>();

        public void SetModalLoop(bool modalLoop)
        {
            ModalLoop = modalLoop;
        }

        /// <summary>
        /// The engine refuses to close while it runs a modal loop or a registration is in progress.
        /// </summary>
        public bool DoShutdownQuicken(bool force)
        {
            ShutdownDone = force || (!ModalLoop && !RegistrationInProgress);
            return ShutdownDone;
        }

        public void CloseQuickenMainWindow()
        {
        }

        public void CEFShutdown()
        {
        }

        /// <summary>
        /// The splash image next to the program; without one the splash stays blank.
        /// </summary>
        public string GetSplashScreenPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Splash.png");
        }

        public void SetLastActivePopup(IntPtr popup)
        {
            LastActivePopup = popup;
        }

        public void DimWindow(IntPtr window, bool undim)
        {
            int exStyle = NativeMethodsHelper.GetWindowLong(window, NativeMethodsHelper.GWL_EXSTYLE);
            if (undim)
            {
                NativeMethodsHelper.SetWindowLong(window, NativeMethodsHelper.GWL_EXSTYLE, exStyle & ~NativeMethodsHelper.WS_EX_LAYERED);
            }
            else
            {
                NativeMethodsHelper.SetWindowLong(window, NativeMethodsHelper.GWL_EXSTYLE, exStyle | NativeMethodsHelper.WS_EX_LAYERED);
                SetLayeredWindowAttributes(window, 0, 160, LWA_ALPHA);
            }
            NativeMethodsHelper.EnableWindow(window, undim);
        }

        public bool TT_ConvertAndWriteValueToDB(TT_DoImportEventArgs importArgs)
        {
            ImportedTaxData.AddRange(importArgs.DataList);
            return true;
        }

        [DllImport("user32.dll")]
        private static extern bool SetLayeredWindowAttributes(IntPtr hwnd, uint colorKey, byte alpha, uint flags);
    }
}
