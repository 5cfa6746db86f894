/*
 * Reads and writes typed values on one property list, each keyed by a PropertyTag whose top four
 * bits give its type.
 */
using System;

namespace DRReportDNC
{
    /// <summary>
    /// A list of typed properties, each found by its tag.
    /// </summary>
    public interface IPropertyObject
    {
        UInt16 Count { get; }

        PropertyTag[] GetIds();

        UInt16 GetPropSize(PropertyTag propertyId);

        /// <summary>
        /// The getters, and the setter overloads below, follow PropertyType in order: Byte, Uint32,
        /// Uint64, DateTime, String, Binary, types 1 to 6.
        /// </summary>
        byte GetPropertyByte(PropertyTag propertyId);

        UInt32 GetPropertyUint32(PropertyTag propertyId);

        UInt64 GetPropertyUint64(PropertyTag propertyId);

        DateTime GetPropertyDateTime(PropertyTag propertyId);

        string GetPropertyString(PropertyTag propertyId);

        byte[] GetPropertyBinary(PropertyTag propertyId);

        void SetProperty(PropertyTag propertyId, byte value);

        void SetProperty(PropertyTag propertyId, UInt32 value);

        void SetProperty(PropertyTag propertyId, UInt64 value);

        void SetProperty(PropertyTag propertyId, DateTime value);

        void SetProperty(PropertyTag propertyId, string value);

        void SetProperty(PropertyTag propertyId, byte[] data);
    }
}
