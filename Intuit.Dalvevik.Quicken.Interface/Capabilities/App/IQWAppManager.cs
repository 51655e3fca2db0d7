namespace Intuit.Dalvevik.Quicken.Capabilities.App
{
    /// <summary>
    /// The managed-to-native calls of the engine, served under the key
    /// "Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager". Each part declares the calls it
    /// makes in its own file of this partial interface.
    /// </summary>
    public partial interface IQWAppManager
    {
    }
}
