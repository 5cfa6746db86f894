/*
 * Event payload carrying filter criteria plus a flag, true by default, that says whether filtering
 * is switched on.
 */
using Norrelix.Models;

namespace QuameLix.Events
{
    class ApplyFilterEvent
    {
        public FilterCriteria FilterParams { get; }
        public bool FilterEnabled { get; }
        public ApplyFilterEvent(FilterCriteria parameters, bool filterEnabled = true)
        {
            FilterParams = parameters;
            FilterEnabled = filterEnabled;
        }
    }
}
