using System.Collections.ObjectModel;

namespace QuameLix.Models
{
    /// <summary>
    /// The reports opened in this session.
    /// </summary>
    public class ReportFilesModel
    {
        public ObservableCollection<ReportModel> Reports { get; } = new ObservableCollection<ReportModel>();
    }
}
