/*
 * Checks a media property object against the rules of a report version.
 */
using DRReportDNC;

namespace Norrelix.ReportHelpers
{
    public interface IMediaNodeValidator
    {
        ValidationResult IsValid(IPropertyObject node, uint odrVersion);
    }
}
