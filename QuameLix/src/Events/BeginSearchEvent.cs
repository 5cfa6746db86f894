/*
 * Event payload pairing the filter criteria and search criteria for starting a search; both are
 * read-only once constructed.
 */
using Norrelix.Models;

namespace QuameLix.Events
{
    class BeginSearchEvent
    {
        public FilterCriteria FilterParams { get; }
        public SearchCriteria SearchParams { get; }
        public BeginSearchEvent(FilterCriteria filterCriteria, SearchCriteria searchCriteria)
        {
            FilterParams = filterCriteria;
            SearchParams = searchCriteria;
        }
    }
}
