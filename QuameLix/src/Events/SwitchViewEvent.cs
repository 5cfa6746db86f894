/*
 * Event payload that names, by string, the view to switch to.
 */
using QuameLix.Models;

namespace QuameLix.Events
{
    class SwitchViewEvent
    {
        public string ViewName { get; }

        public SwitchViewEvent(string viewName)
        {
            ViewName = viewName;
        }
    }
}
