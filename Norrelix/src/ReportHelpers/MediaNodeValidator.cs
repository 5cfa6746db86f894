/*
 * Decides which properties a media node must carry for a version. Version 1 is accepted with no
 * checks. Any other version must carry ItemId, ItemName and StreamId, checked by
 * NodeValidatorHelper, whose result is returned unchanged.
 */
using System.Collections.Generic;
using DRReportDNC;

namespace Norrelix.ReportHelpers
{
    public class MediaNodeValidator : IMediaNodeValidator
    {
        public ValidationResult IsValid(IPropertyObject node, uint odrVersion)
        {
            if (odrVersion == 0x00000001)
            {
                return new ValidationResult { IsValid = true };
            }

            List<PropertyTag> requiredProperties = new List<PropertyTag>
            {
                PropertyTag.ItemId,
                PropertyTag.ItemName,
                PropertyTag.StreamId
            };

            if (odrVersion == 0x00000001)
            {
                requiredProperties.Add(PropertyTag.MediaLabel);
            }

            return NodeValidatorHelper.ValidateRequiredPropertiesOnANode(node, requiredProperties.ToArray());
        }
    }
}
