namespace Intuit.Dalvevik.Quicken.Capabilities.App
{
    /// <summary>
    /// Usage tracking, served under the key "Intuit.Dalvevik.Quicken.Interface.App.IBehaviorTracker".
    /// </summary>
    public interface IBehaviorTracker
    {
        void TrackFeatureEvent(string eventData);
    }
}
