/*
 * Event payload holding one read-only set of filter criteria, given at construction.
 */
using Norrelix.Models;

namespace QuameLix.Events
{
    class FilterEvent
    {
        public FilterCriteria FilterParams { get; }
        public FilterEvent(FilterCriteria parameters)
        {
            FilterParams = parameters;
        }
    }
}
