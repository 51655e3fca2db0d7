namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The group of a usage event. The engine passes it as an int. Events of
    /// enumEventBehaviour are recorded even when instrumentation is off.
    /// </summary>
    public enum enumEventGroup : int
    {
        kEventGroup_UsageStats = 0,
        EG_FEATURE_USAGE = 1,
        EG_USER_ACTIONS = 2,
        MSDE_FirstUse = 3,
        CloudServices = 4,
        enumEventBehaviour = 5
    }
}
