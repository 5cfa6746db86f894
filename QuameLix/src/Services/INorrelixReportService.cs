/*
 * Contract for report operations: opening a report file, walking and searching its TreeItem
 * hierarchy, and exporting it as text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrelix.Models;
using DRReportDNC;
using System.Threading;
using QuameLix.Models;

namespace QuameLix.Services
{
  public interface INorrelixReportService
  {
        IReport OpenReport(string path, uint version);
        /// <summary>
        /// Tree queries take a CancellationTokenSource so long walks can be stopped, and filter and
        /// search criteria default to null.
        /// </summary>
        IEnumerable<TreeItem> GetRootNodes(IReport report, CancellationTokenSource cancelTokenSource);
        IEnumerable<TreeItem> GetNodeChildren(IReport openReport, TreeItem item, bool foldersOnly, CancellationTokenSource cancelTokenSource, FilterCriteria filterCriteria = null);
        bool NodeHasFolders(IReport openReport, TreeItem item, CancellationTokenSource cancelTokenSource);
        IEnumerable<SearchItem> GetSearchResults(IReport openReport, TreeItem item, bool foldersOnly, CancellationTokenSource cancelTokenSource, FilterCriteria filterCriteria = null, SearchCriteria searchCriteria = null);
        CancellationTokenSource CancelTokenSource { get; }
        /// <summary>
        /// Export runs asynchronously; the selected items, filter criteria and search criteria are
        /// optional and default to null.
        /// </summary>
        Task SaveAsTextAsync(IReport report, string downloadPath, IList<TreeItem> selectedItems = null, FilterCriteria filterCriteria = null, SearchCriteria searchCriteria = null);
        uint GetReportVersion(string reportPath);
    }
}
