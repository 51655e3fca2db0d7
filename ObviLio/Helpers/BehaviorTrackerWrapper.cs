/*
 * Sends event strings to the static BehaviorTracker.TrackBehavior call through the
 * IBehaviorTracker interface, tagging each with a feature-usage or user-action event group.
 */
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface.App;
using QWClientUploader;

namespace ObviLio.Helpers
{
    /// <summary>
    /// A simple wrapper for the QWClientUploader.BehaviorTracker.TrackBehavior static method.
    /// </summary>
    class BehaviorTrackerWrapper : IBehaviorTracker
    {
        public void TrackFeatureEvent(string eventData)
        {
            // Both methods pass null as the first argument and differ only in the event group.
            BehaviorTracker.TrackBehavior(null, eventData, enumEventGroup.EG_FEATURE_USAGE);
        }

        public void TrackUserEvent(string eventData)
        {
            BehaviorTracker.TrackBehavior(null, eventData, enumEventGroup.EG_USER_ACTIONS);
        }
    }
}
