/*
 * Event payload carrying a target path string that any caller can set.
 */
using System;

namespace QuameLix.Events
{
    class SaveReportEvent
    {
        public String Path { get; set; }
    }
}
