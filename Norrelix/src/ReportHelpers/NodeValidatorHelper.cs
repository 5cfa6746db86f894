/*
 * Checks that a node carries every tag in a required list and, if any are absent, returns an
 * invalid result with one "Missing required property" text per absent tag.
 */
using System.Linq;
using DRReportDNC;

namespace Norrelix.ReportHelpers
{
    public static class NodeValidatorHelper
    {
        public static ValidationResult ValidateRequiredPropertiesOnANode(INode node, PropertyTag[] requiredProperties)
        {
            // The cast means a node that does not implement IPropertyObject throws
            // InvalidCastException here.
            return ValidateRequiredPropertiesOnANode((IPropertyObject) node, requiredProperties);
        }

        public static ValidationResult ValidateRequiredPropertiesOnANode(IPropertyObject node, PropertyTag[] requiredProperties)
        {
            PropertyTag[] propertyIds = node.GetIds();
            // Intersect yields distinct tags, so matching counts mean all are present only when
            // each required tag is listed once.
            PropertyTag[] foundIds = requiredProperties.Intersect(propertyIds).ToArray();

            if (foundIds.Count() != requiredProperties.Count())
            {
                var missingProperties = requiredProperties.Except(foundIds);
                return new ValidationResult { IsValid = false, Errors = missingProperties.Select(f => $"Missing required property: {f}").ToArray() };
            }

            return new ValidationResult { IsValid = true };
        }
    }
}
