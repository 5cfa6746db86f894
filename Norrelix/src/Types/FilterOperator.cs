/*
 * Comparison chosen for a filter field; Ignore is the default value 0.
 */
using System.Runtime.Serialization;

namespace Norrelix.Types
{
    [DataContract]
    public enum FilterOperator
    {
        Ignore,
        Smaller,
        Before,
        Equal,
        On,
        Larger,
        After,
        Between
    }
}
