/* Stand-in for the engine's native exports, which cannot be had: QWMain.dll (built with QWMAIN
   defined) and QWUtil.dll (built with QWUTIL defined), called by the host control (008). */
#include <windows.h>

#ifdef QWMAIN
/* The engine's main window procedure: each message goes on to the stand-in window's own window
   procedure, which QuickenHost records on the window under this property when it builds it. */
__declspec(dllexport) int __cdecl DummyMainWndProc(HWND hWnd, int message, WPARAM wParam, LPARAM lParam)
{
    WNDPROC original = (WNDPROC)GetPropW(hWnd, L"QuickenHostWndProc");
    if (original == NULL)
    {
        return (int)DefWindowProcW(hWnd, (UINT)message, wParam, lParam);
    }
    return (int)CallWindowProcW(original, hWnd, (UINT)message, wParam, lParam);
}
#endif

#ifdef QWUTIL
/* The engine's accessibility flags, kept for the process. */
static BOOL accessibilityMode;
static BOOL inIAMAccessibilityMode;

__declspec(dllexport) void __cdecl SetAccessibilityProperty(BOOL mode)
{
    accessibilityMode = mode;
}

__declspec(dllexport) void __cdecl SetInIAMAccessibilityMode(BOOL mode)
{
    inIAMAccessibilityMode = mode;
}
#endif
