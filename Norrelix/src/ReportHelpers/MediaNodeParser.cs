/*
 * Builds a MediaNode model from a property node, but only after an injected validator accepts the
 * node for the given version. If the validator rejects it, ParseNode throws ArgumentException with
 * the error texts joined by commas. Otherwise it reads the node's tag list once and copies each
 * known tag that is present into its matching model property. A tag the node lacks leaves that
 * property at its default.
 */
namespace Norrelix.ReportHelpers
{
    using System;
    using System.Linq;
    using DRReportDNC;
    using Norrelix.Models;

    public class MediaNodeParser : IMediaNodeParser
    {
        private readonly IMediaNodeValidator validator;

        public MediaNodeParser(IMediaNodeValidator validator)
        {
            this.validator = validator;
        }

        public MediaNode ParseNode(IPropertyObject mediaNode, uint odrVersion)
        {
            var validationResult = validator.IsValid(mediaNode, odrVersion);

            if (!validationResult.IsValid)
            {
                throw new ArgumentException($"Invalid media node. {String.Join(", ", validationResult.Errors)}");
            }

            MediaNode result = new MediaNode();

            // Each property below is read only when its tag appears in this array, so an absent
            // tag is never looked up on the node.
            PropertyTag[] tags = mediaNode.GetIds();

            if (tags.Any(p => p == PropertyTag.MediaLabel))
            {
                result.MediaLabel = mediaNode.GetPropertyString(PropertyTag.MediaLabel);
            }

            if (tags.Any(p => p == PropertyTag.MediaBarcode))
            {
                result.MediaBarcode = mediaNode.GetPropertyString(PropertyTag.MediaBarcode);
            }

            if (tags.Any(p => p == PropertyTag.ItemId))
            {
                result.ItemId = mediaNode.GetPropertyString(PropertyTag.ItemId);
            }

            if (tags.Any(p => p == PropertyTag.ItemName))
            {
                result.Name = mediaNode.GetPropertyString(PropertyTag.ItemName);
            }

            if (tags.Any(p => p == PropertyTag.StreamId))
            {
                // StreamId is the one tag read as an unsigned 32-bit number, and it lands in
                // MediaGroupId; ItemName likewise lands in Name.
                result.MediaGroupId = mediaNode.GetPropertyUint32(PropertyTag.StreamId);
            }

            if (tags.Any(p => p == PropertyTag.MediaSetName))
            {
                result.MediaSetName = mediaNode.GetPropertyString(PropertyTag.MediaSetName);
            }
            
            return result;
        }
    }
}
