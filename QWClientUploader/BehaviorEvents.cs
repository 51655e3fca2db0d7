using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.Dalvevik.Quicken.Interface.App;

namespace QWClientUploader
{
    /// <summary>
    /// One recorded usage event. The event text is "Category/Action", optionally followed by
    /// ";key=value" segments. The category keeps its closing '/', so the page receives the two
    /// joined as the event name that was sent.
    /// </summary>
    [Serializable]
    public class BehaviorEvents
    {
        public BehaviorEvents(enumEventGroup eventGroup, string eventData)
        {
            EventGroup = eventGroup;
            Segments = new Dictionary<string, string>();
            var parts = (eventData ?? "").Split(';');
            var split = parts[0].LastIndexOf('/') + 1;
            Category = parts[0].Substring(0, split);
            EventAction = parts[0].Substring(split);
            foreach (var segment in parts.Skip(1))
            {
                var equals = segment.IndexOf('=');
                if (equals > 0)
                {
                    Segments[segment.Substring(0, equals)] = segment.Substring(equals + 1);
                }
            }
        }

        public enumEventGroup EventGroup { get; private set; }

        public string Category { get; private set; }

        public string EventAction { get; private set; }

        public IDictionary<string, string> Segments { get; private set; }
    }
}
