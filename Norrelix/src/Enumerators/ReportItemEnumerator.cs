/*
 * Turns report nodes into ReportItem objects. For each property tag on the current node, it picks
 * a reader from the tag's type bits and assigns the value by reflection to the ReportItem property
 * named after that tag. Two binary tags are decoded specially: MatchSet becomes parsed MediaNode
 * entries, and MediaIds becomes a length-prefixed UTF-16 id list. Current builds a fresh item on
 * every read, but only after a move has set movedToNextItem. The public constructor resolves a
 * ReportItem to its node through the report before Initialize runs.
 */
using DRReportDNC;
using Norrelix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Norrelix.ReportHelpers;

namespace Norrelix.Enumerators
{
    public partial class ReportItemEnumerator : IEnumerator<ReportItem>
    {
        /// <summary>
        /// ReportItem members whose names differ from the tags that fill them.
        /// </summary>
        private static IDictionary<string, string> tagNames = new Dictionary<string, string>
        {
            { nameof(ReportItem.MediaSet), nameof(PropertyTag.MatchSet) },
            { nameof(ReportItem.LegacyMediaIds), nameof(PropertyTag.MediaIds) },
            { nameof(ReportItem.PropertySchemaVersion), nameof(PropertyTag.PropSchemaVersion) }
        };

        /// <summary>
        /// Maps a tag name to the ReportItem property it fills. Every property except ItemId is
        /// keyed by its own name, or by the tag name from tagNames, so LegacyMediaIds is keyed
        /// "MediaIds". ItemId is left out because it comes from the node handle. Static
        /// initializers run in textual order, so tagNames must stay above this field.
        /// </summary>
        private static IDictionary<string, PropertyInfo> properties = typeof(ReportItem)
            .GetRuntimeProperties()
            .Where(x => !x.Name.Equals("ItemId"))
            .ToDictionary(x => tagNames.ContainsKey(x.Name) ? tagNames[x.Name] : x.Name, x => x);


        private IReport report;

        private INode node;

        /// <summary>
        /// The node ToReportItem reads; when it is null, Current yields null instead of an item.
        /// </summary>
        private INode currentNode;

        /// <summary>
        /// Gates Current: until this is true, reading Current throws rather than building an item.
        /// </summary>
        private bool movedToNextItem = false;

        private GetNextDelegate GetChildInternal;

        private bool stepChildrenCompleted = false;

        private bool childrenCompleted = false;

        /// <summary>
        /// Each read calls ToReportItem again, so two reads give two separate objects built from
        /// the node's current property values.
        /// </summary>
        public ReportItem Current
        {
            get
            {
                if (movedToNextItem)
                {
                    return ToReportItem();
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }

        object System.Collections.IEnumerator.Current => Current;

        private ReportItemEnumerator(IReport report, INode node)
        {
            Initialize(report, node);
        }

        /// <summary>
        /// A null ReportItem gives a null node; otherwise its ItemId is passed to report.GetNode to
        /// find the node.
        /// </summary>
        public ReportItemEnumerator(IReport report, ReportItem node) : this(report, node != null ? report.GetNode(node.ItemId) : null)
        {
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// The property holds back-to-back records, each a 2-byte length read by BitConverter
        /// followed by that many bytes of UTF-16 text. For bytes 04 00 41 00 42 00, the length is
        /// 4, the id is "AB", and the offset moves to 6. A missing or empty property gives an empty
        /// array.
        /// </summary>
        private string[] GetLegacyMediaIds(INode sessionNode)
        {
            var result = new List<string>();

            // The default UnicodeEncoding reads little-endian UTF-16, so the length counts bytes,
            // two per character.
            var encoding = new UnicodeEncoding();

            if (sessionNode.GetPropSize(PropertyTag.MediaIds) > 0)
            {
                byte[] propertyBinary = sessionNode.GetPropertyBinary(PropertyTag.MediaIds);

                int offset = 0;

                // The loop runs only while more than two bytes remain past the offset.
                while ((offset + 2) < propertyBinary.Length)
                {
                    // Read length
                    ushort length = BitConverter.ToUInt16(propertyBinary, offset);

                    // Stops on a length that would read past the end of the buffer, before any
                    // bytes are decoded.
                    if ((offset + 2 + length) > propertyBinary.Length)
                        throw new Exception("Invalid media id format on session");

                    string mediaId = encoding.GetString(propertyBinary, (offset + 2), length);

                    // A trailing NUL character stored as part of the id is dropped; an empty id stays
                    // empty.
                    if (mediaId.Length > 0 && mediaId[mediaId.Length - 1] == 0)
                    {
                        mediaId = mediaId.Remove(mediaId.Length - 1);
                    }

                    result.Add(mediaId);

                    // Skips the 2-byte prefix plus the text bytes to reach the next record.
                    offset += (2 + length);
                }
            }

            return result.ToArray();
        }

        private ReportItem ToReportItem()
        {
            ReportItem result = new ReportItem();

            if (currentNode == null)
            {
                return null;
            }

            Func<PropertyTag, object> access = null;

            var ids = currentNode.GetIds();

            // Default to Version 1 until we get a property to tell us otherwise
            uint propertySchemaVersion = 1;

            if (ids.Any(p => p == PropertyTag.PropSchemaVersion))
            {
                propertySchemaVersion = currentNode.GetPropertyUint32(PropertyTag.PropSchemaVersion);
            }

            foreach (PropertyTag propertyTag in currentNode.GetIds())
            {
                try
                {
                    // Unknown tags are skipped and never reach the property map.
                    if (propertyTag == PropertyTag.Unknown)
                    {
                        continue;
                    }

                    // The top four bits of the 16-bit tag give its value type; for a tag 0x3005,
                    // shifting right by 12 gives 3.
                    var type = (PropertyType)(((ushort)propertyTag) >> 12);

                    switch (type)
                    {
                        case PropertyType.Byte:
                            access = x => currentNode.GetPropertyByte(x);
                            break;
                        case PropertyType.Binary:
                            if (propertyTag == PropertyTag.MatchSet)
                            {
                                // Loads the tag into an object list, which the using block
                                // disposes. Each entry is parsed with the node's schema version,
                                // so MatchSet entries follow the version read above.
                                access = (x) =>
                                {
                                    var mediaNodes = new List<MediaNode>();
                                    IMediaNodeParser mediaNodeParser = new MediaNodeParser(new MediaNodeValidator());
                                    using (var matchSet = Allocators.AllocObjectList())
                                    {
                                        matchSet.Load(currentNode, PropertyTag.MatchSet);
                                        for (ushort i = 0; i < matchSet.Count; i++)
                                        {
                                            mediaNodes.Add(mediaNodeParser.ParseNode(matchSet[i], propertySchemaVersion));
                                        }
                                    }

                                    return mediaNodes.ToArray();
                                };
                            }
                            else if (propertyTag == PropertyTag.MediaIds)
                            {
                                access = (x) =>
                                {
                                    // Legacy ids become MediaNode objects with only ItemId set.
                                    return GetLegacyMediaIds(currentNode).Select(s => new MediaNode() { ItemId = s }).ToArray();
                                };
                            }
                            else
                            {
                                access = (x) =>
                                {
                                    return currentNode.GetPropertyBinary(x);
                                };
                            }
                            break;
                        case PropertyType.DateTime:
                            access = (x) =>
                            {
                                return currentNode.GetPropertyDateTime(x);
                            };
                            break;
                        case PropertyType.String:
                            access = (x) =>
                            {
                                return currentNode.GetPropertyString(x);
                            };
                            break;
                        case PropertyType.Uint32:
                            access = (x) =>
                            {
                                return currentNode.GetPropertyUint32(x);
                            };
                            break;
                        case PropertyType.Uint64:
                            access = (x) =>
                            {
                                return currentNode.GetPropertyUint64(x);
                            };
                            break;
                        default:
                            break;
                    }
                    // The reader runs only here, so nothing is read for a tag that has no matching
                    // ReportItem property. SetValue needs the boxed value to fit the property
                    // type; for example, a byte fits PercentRead's byte?.
                    if (properties.ContainsKey(propertyTag.ToString()))
                    {
                        properties[propertyTag.ToString()].SetValue(result, access(propertyTag));
                    }
                }
                catch (ArgumentOutOfRangeException e)
                {
                    // An out-of-range PercentRead is dropped and the property stays null. Any
                    // other tag gets context added to the exception, which is then rethrown.
                    if (propertyTag == PropertyTag.PercentRead)
                    {
                        // Some reports hold bad data in this property;
                        // ignore it and leave the default value for the type.
                        continue;
                    }
                    else
                    {
                        e.Data.Add("Norrelix", "Value read from ODR for property " + propertyTag.ToString() + " is out of range");
                        throw e;
                    }
                }
            }
            // ItemId comes from the node handle, and Type is the NodeType member name of the
            // node's type.
            result.ItemId = currentNode.GetHandle();
            result.Type = Enum.GetName(typeof(NodeType), currentNode.Type);


            if (result.PercentRead != null)
            {
                // Make sure that we don't exceed 100 percent read
                if (result.PercentRead.Value > 100)
                {
                    result.PercentRead = 100;
                }
            }

            return result;
        }
        /// <summary>
        /// Signature for a step that gets the next node under a given parent; GetChildInternal
        /// holds one.
        /// </summary>
        private delegate INode GetNextDelegate(INode parent);
    }
}
