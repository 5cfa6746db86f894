/*
 * Event payload listing report paths; only code in this assembly can assign the collection.
 */
using System.Collections.Generic;

namespace QuameLix.Events
{
    public class ReportsLoadedEvent
    {
        public ICollection<string> ReportPaths { get; internal set; }
    }
}
