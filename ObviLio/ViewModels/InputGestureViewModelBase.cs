using System;
using Intuit.Dalvevik.Quicken.Interface.App;

namespace ObviLio.ViewModels
{
    /// <summary>
    /// State shared by every gesture and menu item: whether the full-screen sign-in content covers
    /// the window, and the handles of the managed window and of the engine's frame.
    /// </summary>
    public abstract class InputGestureViewModelBase : ViewModelBase
    {
        public static bool FullScreenIAMInDisplay { get; set; }

        public static IntPtr ManagedWindowHandle { get; set; }

        public static IntPtr UnmanagedFrameHandle { get; set; }
    }
}
