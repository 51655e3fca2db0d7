// Stand-in for the engine's sign-in interface: it has no HTML window, so it records the pop-up
// page it is asked to show and its parent window.
using System;

namespace InsideQuicken
{
    public class CAuthInterface
    {
        public static string LastPopUp { get; private set; }

        public static IntPtr LastPopUpParent { get; private set; }

        public void InvokeHTMLPopUp(string file, IntPtr parent)
        {
            LastPopUp = file;
            LastPopUpParent = parent;
        }
    }
}
