/*
 * Signature-check filter choice; the default value 0 is NotSupported.
 */
using System.Runtime.Serialization;

namespace Norrelix.Types
{
    [DataContract]
    public enum SignatureOption
    {
        NotSupported,
        CheckedAndMatched,
        CheckedAndMismatched,
        All
    }
}
