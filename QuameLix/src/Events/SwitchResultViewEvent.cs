/*
 * Event payload with one flag telling whether the search result view should be active.
 */
namespace QuameLix.Events
{
    class SwitchResultViewEvent
    {
        public bool IsSearchViewActive { get; }

        public SwitchResultViewEvent(bool isSearchViewActive)
        {
            IsSearchViewActive = isSearchViewActive;
        }
    }
}
