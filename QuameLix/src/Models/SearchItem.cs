/*
 * A tree item built with all statistics stored, flagged by IsMatch for search results.
 */
using Norrelix.Models;

namespace QuameLix.Models
{
    public class SearchItem : TreeItem
    {
        public SearchItem(ReportItem reportItem, TreeItem parentItem)
            : base(reportItem, parentItem, storeAllStats: true)
        { }

        public bool IsMatch { get; set; }
    }
}
