using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The handler sets the single sign-on end point of the tax optimizer.
    /// </summary>
    public class TaxOptimizerSSOEventArgs : EventArgs
    {
        public string TaxOptimizerEndPoint { get; set; }
    }
}
