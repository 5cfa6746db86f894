/*
 * Holds the settings used to filter report items. A new instance lets everything through: the name
 * pattern is "*", the Good, Suspect and Partial flags are true, and signatures are All. The three
 * operators start at Ignore, the enum's first member, and every bound starts null. The copy
 * constructor copies each property one at a time, and a null source leaves the defaults.
 */
using System;
using Norrelix.Types;

namespace Norrelix.Models
{
    public class FilterCriteria
    {
        public string NameFilter { get; set; } = "*";

        public bool ShowGood { get; set; } = true;

        public bool ShowSuspect { get; set; } = true;

        public bool ShowPartial { get; set; } = true;

        public SignatureOption SignaturesFilter { get; set; } = SignatureOption.All;

        public FilterCriteria()
        {
        }

        /// <summary>
        /// Every property is copied by hand, so a new property needs its own line here or copies
        /// will keep its default.
        /// </summary>
        public FilterCriteria(FilterCriteria fc)
        {
            if (fc != null)
            {
                NameFilter = fc.NameFilter;
                PercentReadOperator = fc.PercentReadOperator;
                MinPercentReadFilter = fc.MinPercentReadFilter;
                MaxPercentReadFilter = fc.MaxPercentReadFilter;
                SizeOperator = fc.SizeOperator;
                MinSizeFilter = fc.MinSizeFilter;
                MaxSizeFilter = fc.MaxSizeFilter;
                ModifiedDateOperator = fc.ModifiedDateOperator;
                MinModDateFilter = fc.MinModDateFilter;
                MaxModDateFilter = fc.MaxModDateFilter;
                ShowGood = fc.ShowGood;
                ShowSuspect = fc.ShowSuspect;
                ShowPartial = fc.ShowPartial;
                SignaturesFilter = fc.SignaturesFilter;
                RepairableConditionFlagsFilter = fc.RepairableConditionFlagsFilter;
            }
        }

        /// <summary>
        /// Together with the two bounds below it, this describes a percent-read test; Between would
        /// use both bounds.
        /// </summary>
        public FilterOperator PercentReadOperator { get; set; }

        public uint? MinPercentReadFilter { get; set; }

        public uint? MaxPercentReadFilter { get; set; }

        public FilterOperator SizeOperator { get; set; }

        public ulong? MinSizeFilter { get; set; }

        public ulong? MaxSizeFilter { get; set; }

        public FilterOperator ModifiedDateOperator { get; set; }

        public DateTime? MinModDateFilter { get; set; }

        public DateTime? MaxModDateFilter { get; set; }

        /// <summary>
        /// Defaults to 0 and is copied as a plain uint.
        /// </summary>
        public uint RepairableConditionFlagsFilter { get; set; }
    }
}
