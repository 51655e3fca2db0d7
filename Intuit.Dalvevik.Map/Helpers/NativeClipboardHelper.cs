using System;
using System.Diagnostics;
using ObviLio.Helpers;

namespace Intuit.Dalvevik.Map.Helpers
{
    /// <summary>
    /// Follows the engine's edit control that has the focus, so the managed Edit menu can cut,
    /// copy and paste in it and give it the focus back when a menu closes.
    /// </summary>
    public static class NativeClipboardHelper
    {
        private const uint EVENT_OBJECT_FOCUS = 0x8005;

        private static NativeMethodsHelper.WinEventDelegate focusChangedCallback;

        private static IntPtr focusHook;

        public static bool IsOnEditField { get; private set; }

        public static IntPtr CurrentEditHandle { get; private set; }

        /// <summary>
        /// Hooks the focus changes of this process; the callbacks arrive on the calling thread's
        /// message loop.
        /// </summary>
        public static void Init()
        {
            if (focusHook != IntPtr.Zero)
            {
                return;
            }

            focusChangedCallback = OnFocusChanged;
            focusHook = NativeMethodsHelper.SetWinEventHook(EVENT_OBJECT_FOCUS, EVENT_OBJECT_FOCUS, IntPtr.Zero,
                                                            focusChangedCallback,
                                                            (uint)Process.GetCurrentProcess().Id, 0, 0);
        }

        /// <summary>
        /// Gives the focus to handle, or with IntPtr.Zero back to the edit field that had it.
        /// </summary>
        public static void ResetFocus(IntPtr handle)
        {
            IntPtr target = handle != IntPtr.Zero ? handle : (IsOnEditField ? CurrentEditHandle : IntPtr.Zero);
            if (target != IntPtr.Zero)
            {
                NativeMethodsHelper.SetFocus(target);
            }
        }

        private static void OnFocusChanged(IntPtr hook, uint eventType, IntPtr hWnd, int idObject, int idChild,
                                           uint eventThread, uint eventTime)
        {
            string className = NativeMethodsHelper.GetWindowClassName(hWnd) ?? string.Empty;

            // The WPF window and its menu popups take the focus while a menu is used: the edit
            // field the menu acts on is kept.
            if (className.StartsWith("HwndWrapper", StringComparison.Ordinal))
            {
                return;
            }

            IsOnEditField = className.IndexOf("Edit", StringComparison.OrdinalIgnoreCase) >= 0;
            if (IsOnEditField)
            {
                CurrentEditHandle = hWnd;
            }
        }
    }
}
