/*
 * Tree items selected for a partial export and the destination file path.
 */
using System.Collections.Generic;

namespace QuameLix.Models
{
    public class PartialReportData
    {
        public IList<TreeItem> SelectedItems { get; set; }
        public string DownloadPath { get; set; }
    }
}
