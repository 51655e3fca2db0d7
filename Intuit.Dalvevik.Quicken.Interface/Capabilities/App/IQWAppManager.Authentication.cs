namespace Intuit.Dalvevik.Quicken.Capabilities.App
{
    public partial interface IQWAppManager
    {
        /// <summary>Adds a line to the engine's connection log.</summary>
        void AddConnLogMsg(string message, short severity, string source);
    }
}
