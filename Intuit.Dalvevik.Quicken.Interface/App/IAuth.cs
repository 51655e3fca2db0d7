namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The engine's user, vault, profile and settings calls, served under the key
    /// "Intuit.Dalvevik.Quicken.Interface.Auth.IAuth". Each part declares the calls it makes in
    /// its own file of this partial interface.
    /// </summary>
    public partial interface IAuth
    {
    }
}
