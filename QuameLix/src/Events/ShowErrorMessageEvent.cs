/*
 * Event payload carrying error message text through a public setter.
 */
using System;

namespace QuameLix.Events
{
    public class ShowErrorMessageEvent
    {
        public String Message { get; set; }
    }
}
