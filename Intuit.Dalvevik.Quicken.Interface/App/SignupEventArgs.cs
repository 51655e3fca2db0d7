using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// A request to start registration. CallerStruct is the native caller's structure, handed back
    /// with the sign-up response.
    /// </summary>
    public class SignupEventArgs : EventArgs
    {
        public RegFlowSelection.RegistrationType RegType { get; set; }

        public bool Async { get; set; }

        public IntPtr CallerStruct { get; set; }
    }
}
