/*
 * Turns one media property object into a MediaNode for a given report version.
 */
using DRReportDNC;
using Norrelix.Models;

namespace Norrelix.ReportHelpers
{
    public interface IMediaNodeParser
    {
        MediaNode ParseNode(IPropertyObject mediaNode, uint odrVersion);
    }
}
