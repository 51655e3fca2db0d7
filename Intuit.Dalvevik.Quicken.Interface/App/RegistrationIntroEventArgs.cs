using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// A request to show the registration flow of the given type.
    /// </summary>
    public class RegistrationIntroEventArgs : EventArgs
    {
        public RegFlowSelection.RegistrationType RegFlowEnum { get; set; }
    }
}
