/*
 * Event payload carrying a single read-only TreeItem given at construction.
 */
using QuameLix.Models;

namespace QuameLix.Events
{
    class OpenFolderLocationEvent
    {
        public TreeItem Item { get; }

        public OpenFolderLocationEvent(TreeItem item)
        {
            Item = item;
        }
    }
}
