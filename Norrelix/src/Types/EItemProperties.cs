/*
 * Bit flags for item properties, combined with bitwise OR and tested with HasFlag or a mask.
 * Values are not contiguous, and Undeleted is listed before Duplicate even though its bit is
 * higher; only the bit values matter. The uint base type is needed so the highest bit,
 * MsAttribSystem, fits.
 */
using System;

// All the odr ItemProperties constants
namespace Norrelix.Types
{
    [Flags]
    public enum EItemProperties : uint
    {
        Orphan          = 0x00000001,

        Folder          = 0x00000002,

        ContainsThumbs  = 0x00000004,

        Deleted         = 0x00000010,

        Encrypted       = 0x00000020,

        Compressed      = 0x00000040,

        AltStreams      = 0x00000080,

        MacStreams      = 0x00000100,

        SymLink         = 0x00000200,

        Contiguous      = 0x00000400,

        NonContiguous   = 0x00000800,

        Crosslinked     = 0x00010000,

        AltStreamError  = 0x00020000,

        Rebuilt         = 0x00100000,

        Undeleted       = 0x00400000,

        Duplicate       = 0x00200000,

        MsAttribArchive = 0x10000000,

        MsAttribHidden  = 0x20000000,

        MsAttribReadOnly= 0x40000000,

        /// <summary>
        /// Uses bit 31, which needs the unsigned base type.
        /// </summary>
        MsAttribSystem  = 0x80000000,

        Checked         = 0x01000000,

        Match           = 0x02000000,

        NotSupported    = 0x04000000

    }
}
