/*
 * Event payload shaped like BeginSearchEvent: read-only filter and search criteria given at
 * construction.
 */
using Norrelix.Models;

namespace QuameLix.Events
{
    class SearchEvent
    {
        public FilterCriteria FilterParams { get; }
        public SearchCriteria SearchParams { get; }
        public SearchEvent(FilterCriteria filterCriteria, SearchCriteria searchCriteria)
        {
            FilterParams = filterCriteria;
            SearchParams = searchCriteria;
        }
    }
}
