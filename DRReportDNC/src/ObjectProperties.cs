/*
 * Reads and writes typed properties of one native property list through the PropListPInvoke calls,
 * using the handle given to the constructor. Every getter and setter runs its native call through
 * Helpers.ThrowOnFailure, so any nonzero status becomes a DRReportException. The exception is
 * GetPropSize, which also accepts status -108. String and binary reads first ask for the size in
 * bytes, then allocate a buffer of that size. The extension methods treat a size of 0 as an absent
 * property and return the caller's default instead of reading it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DRReportDNC
{
    public static class PropertyHelper
    {
        public static PropertyTag BuildPropTag(UInt16 id, PropertyType type)
        {
          // The type goes into the top 4 bits and the id into the low 12. For example, id 0x005
          // with a type value of 3 gives 0x3005. Ids above 0x0FFF overlap the type bits because of
          // the OR.
          return (PropertyTag)((UInt16)(id | ((UInt16)type << 12)));
        }
    }

    public class ObjectProperties : IPropertyObject
    {
        /// <summary>
        /// Every call below passes this handle to the native layer unchanged.
        /// </summary>
        private IntPtr propertyListHandle;

        public ObjectProperties(IntPtr propertyListHandle)
        {
            this.propertyListHandle = propertyListHandle;
        }

        // Returns the property count
        public UInt16 Count
        {
          get { return PropListPInvoke.GetPropCount(propertyListHandle); }
        }

        // Gets an array of property ids in the current object
        public PropertyTag[] GetIds()
        {
          var propertyList = new List<PropertyTag>();
          var enumHandle = IntPtr.Zero;

          // If this call throws, the try block is never entered, so no enumerator is freed.
          Helpers.ThrowOnFailure(() => PropListPInvoke.GetPropIdEnum(propertyListHandle, out enumHandle));

          try
          {
            // Any nonzero result from MoveNext ends the loop without an error. Only a failing
            // Get16 throws, and the finally block still frees the enumerator in that case.
            while (PropEnumPInvoke.MoveNext(enumHandle) == 0)
            {
              UInt16 id = 0;
              Helpers.ThrowOnFailure(() => PropEnumPInvoke.Get16(enumHandle, out id));
              propertyList.Add((PropertyTag)id);
            }
          }
          finally
          {
            PropEnumPInvoke.Free(enumHandle);
          }

          return propertyList.ToArray();
        }

        public UInt16 GetPropSize(PropertyTag propertyId)
        {
            UInt16 size = 0;
            var hr = PropListPInvoke.GetPropSize(propertyListHandle, (UInt16)propertyId, out size);
            // Status -108 is returned as a size rather than thrown. The size is 0 unless the
            // native side wrote one, and the extension methods treat 0 as a missing property.
            if (hr != 0 && hr != -108)
              throw new DRReportException(string.Format("DRReport error {0}", hr), null);
            return size;
        }

        public byte GetPropertyByte(PropertyTag propertyId)
        {
            byte value = 0;
            Helpers.ThrowOnFailure(() => PropListPInvoke.GetPropertyUint8(propertyListHandle, (UInt16)propertyId, ref value));
            return value;
        }

        public UInt32 GetPropertyUint32(PropertyTag propertyId)
        {
            UInt32 value = 0;
            Helpers.ThrowOnFailure(() => PropListPInvoke.GetPropertyUint32(propertyListHandle, (UInt16)propertyId, ref value));
            return value;
        }

        public UInt64 GetPropertyUint64(PropertyTag propertyId)
        {
            UInt64 value = 0;
            Helpers.ThrowOnFailure(() => PropListPInvoke.GetPropertyUint64(propertyListHandle, (UInt16)propertyId, ref value));
            return value;
        }

        public DateTime GetPropertyDateTime(PropertyTag propertyId)
        {
            Int64 rawData = 0;
            Helpers.ThrowOnFailure(() => PropListPInvoke.GetPropertyFiletime(propertyListHandle, (UInt16)propertyId, ref rawData));
            // The raw value is a Windows FILETIME (100-nanosecond ticks since 1601 UTC). The
            // result has DateTimeKind.Utc, and a negative value makes FromFileTimeUtc throw.
            return DateTime.FromFileTimeUtc(rawData);
        }

        public string GetPropertyString(PropertyTag propertyId)
        {
            var size = GetPropSize(propertyId);
            if (size > 0)
            {
                // Size is in bytes, and the two extra zeroed bytes leave room for a UTF-16
                // terminator. For example, size 10 gives a 12-byte buffer, so maxChars is 6.
                var sizeWithZeroPadding = (UInt16)(size + 2);
                var data = new byte[sizeWithZeroPadding];

                Helpers.ThrowOnFailure(() => PropListPInvoke.GetPropertyStringW(propertyListHandle, (UInt16)propertyId, data, sizeWithZeroPadding / 2));

                var encoder = new UnicodeEncoding();
                // The whole buffer is decoded, so the padding shows up as trailing '\0'
                // characters. TrimEnd removes them, along with any zeros at the end of the stored
                // value itself.
                var stringValue = encoder.GetString(data);
                return stringValue.TrimEnd('\0');
            }
            else
            {
                return "";
            }
        }

        public byte[] GetPropertyBinary(PropertyTag propertyId)
        {
            var size = GetPropSize(propertyId);
            // The array is created before the size check, so a size of 0 returns an empty array
            // rather than null.
            var data = new byte[size];

            if (size > 0)
            {
                // The count passed is the byte size reported by GetPropSize.
                Helpers.ThrowOnFailure(() => PropListPInvoke.GetPropertyArrayUint8(propertyListHandle, (UInt16)propertyId, data, size));
            }

            return data;
        }

        public void SetProperty(PropertyTag propertyId, byte value)
        {
            Helpers.ThrowOnFailure(() => PropListPInvoke.SetPropertyUint8(propertyListHandle, (UInt16)propertyId, value));
        }

        public void SetProperty(PropertyTag propertyId, UInt32 value)
        {
            Helpers.ThrowOnFailure(() => PropListPInvoke.SetPropertyUint32(propertyListHandle, (UInt16)propertyId, value));
        }

        public void SetProperty(PropertyTag propertyId, UInt64 value)
        {
            Helpers.ThrowOnFailure(() => PropListPInvoke.SetPropertyUint64(propertyListHandle, (UInt16)propertyId, value));
        }

        public void SetProperty(PropertyTag propertyId, DateTime value)
        {
            var filetime = value.ToFileTimeUtc();
            // The FILETIME is passed by reference, unlike the integer setters, which pass their
            // values directly.
            Helpers.ThrowOnFailure(() => PropListPInvoke.SetPropertyFiletime(propertyListHandle, (UInt16)propertyId, ref filetime));
        }

        public void SetProperty(PropertyTag propertyId, string value)
        {
            // The length is in UTF-16 characters, not bytes. A null value throws a
            // NullReferenceException when ThrowOnFailure invokes the lambda.
            Helpers.ThrowOnFailure(() => PropListPInvoke.SetPropertyStringW(propertyListHandle, (UInt16)propertyId, value, value.Length));
        }

        public void SetProperty(PropertyTag propertyId, byte[] data)
        {
            // The length is in bytes, and a null array throws a NullReferenceException when
            // ThrowOnFailure invokes the lambda.
            Helpers.ThrowOnFailure(() => PropListPInvoke.SetPropertyArrayUint8(propertyListHandle, (UInt16)propertyId, data, data.Length));
        }
    }

    /// <summary>
    /// Each method makes two native calls: a size query, then a typed read. A typed read that fails
    /// with nonzero size still throws.
    /// </summary>
    public static class PropertyObjectExtensions
    {
        public static string GetStringProperty(this IPropertyObject obj, PropertyTag propertyId, string defaultValue)
        {
            if (obj.GetPropSize(propertyId) == 0)
                return defaultValue;
            else
                return obj.GetPropertyString(propertyId);
        }

        public static DateTime GetDateTimeProperty(this IPropertyObject obj, PropertyTag propertyId, DateTime defaultValue)
        {
            if (obj.GetPropSize(propertyId) == 0)
                return defaultValue;
            else
                return obj.GetPropertyDateTime(propertyId);
        }

        public static byte GetValueProperty(this IPropertyObject obj, PropertyTag propertyId, byte defaultValue)
        {
            if (obj.GetPropSize(propertyId) == 0)
                return defaultValue;
            else
                return obj.GetPropertyByte(propertyId);
        }

        public static UInt32 GetValueProperty(this IPropertyObject obj, PropertyTag propertyId, UInt32 defaultValue)
        {
            if (obj.GetPropSize(propertyId) == 0)
                return defaultValue;
            else
                return obj.GetPropertyUint32(propertyId);
        }

        public static UInt64 GetValueProperty(this IPropertyObject obj, PropertyTag propertyId, UInt64 defaultValue)
        {
            if (obj.GetPropSize(propertyId) == 0)
                return defaultValue;
            else
                return obj.GetPropertyUint64(propertyId);
        }
    }
}
