/*
 * Maps display names to EItemProperties flags for condition lists, and converts between flag
 * combinations and those names. Every method rebuilds the same list, so its order, starting with
 * Ignore, decides the order of the returned names.
 */
using System.Collections.Generic;
using Norrelix.Types;

namespace QuameLix.ViewModels
{
    public static class FileConditionsCollection
    {
        public static List<KeyValuePair<string, EItemProperties>> GetConditionsList()
        {
            // Ignore maps to the zero value, so it adds no bit to any combination.
            return new List<KeyValuePair<string, EItemProperties>>
            {
                new KeyValuePair<string, EItemProperties>("Ignore", (EItemProperties)0),
                new KeyValuePair<string, EItemProperties>("Orphan", EItemProperties.Orphan),
                new KeyValuePair<string, EItemProperties>("Deleted", EItemProperties.Deleted),
                new KeyValuePair<string, EItemProperties>("Duplicated", EItemProperties.Duplicate),
                new KeyValuePair<string, EItemProperties>("Alternate Stream Error", EItemProperties.AltStreamError),
                new KeyValuePair<string, EItemProperties>("Cross-Link", EItemProperties.Crosslinked),
                new KeyValuePair<string, EItemProperties>("Undeleted", EItemProperties.Undeleted),
                new KeyValuePair<string, EItemProperties>("Rebuilt", EItemProperties.Rebuilt)
            };
        }
        public static EItemProperties GetAllSelectedConditionsValue()
        {
            // ORs every listed flag together; the zero entry changes nothing.
            EItemProperties result = (EItemProperties)0;
            foreach(var cond in GetConditionsList())
            {
                result |= cond.Value;
            }
            return result;
        }
        public static bool CheckIfExactlyOneFlagIsSet(EItemProperties value)
        {
            var num = (uint)value;
            // A value has exactly one bit when clearing its lowest set bit leaves zero: 4 & 3 is
            // 0, so true; 6 & 5 is 4, so false. Zero is excluded explicitly.
            return num != 0 && (num & (num - 1)) == 0;
        }
        public static List<string> GetSetNamesList(EItemProperties value)
        {
            List<string> result = new List<string>();
            foreach (var cond in GetConditionsList())
            {
                // An entry is named when any of its bits overlaps value. Ignore never matches
                // because its value is zero, and an input of zero gives an empty list.
                if ((value & cond.Value) != 0)
                {
                    result.Add(cond.Key);
                }
            }
            return result;
        }
    }
}
