/*
 * Describes one media entry, parsed from a match set or built from a legacy id that sets only
 * ItemId.
 */
namespace Norrelix.Models
{
    public class MediaNode
    {
        public string MediaLabel { get; set; }

        public string MediaBarcode { get; set; }

        public string ItemId { get; set; }

        public string Name { get; set; }

        public uint MediaGroupId { get; set; }

        public string MediaSetName { get; set; }
    }
}
