/*
 * Tests ReportItemComparer.Check on single ReportItems against FilterCriteria and an optional
 * SearchCriteria. File and Folder build the items under test, and each Fact changes one criterion
 * at a time. The items follow from the defaults: a 500-byte file read to 100% with no flags, and a
 * "docs" directory with flags 0x2. Covered are name patterns and case, size and percent operators,
 * day-based date operators, the good, partial and suspect switches, signature and
 * repairable-condition flags, and search type and extension limits.
 */
using System;
using Norrelix.Models;
using Norrelix.Reports;
using Norrelix.Types;
using Xunit;

namespace Tests.Norrelix
{
    public class ComparerTests
    {
        /// <summary>
        /// The modified time is a local time at noon, so date filters on the same calendar day
        /// match wherever the test runs.
        /// </summary>
        private static ReportItem File(string name = "Photo.JPG", ulong? size = 500, byte? percent = 100, uint flags = 0) => new ReportItem
        {
            Type = "File",
            Name = name,
            Size = size,
            PercentRead = percent,
            Flags = flags,
            ModifiedTime = new DateTime(2024, 5, 6, 12, 0, 0, DateTimeKind.Local),
        };

        private static ReportItem Folder(string type = "Directory") => new ReportItem { Type = type, Name = "docs", Flags = 0x2 };

        private static bool Check(FilterCriteria filter, ReportItem item, SearchCriteria search = null) =>
            new ReportItemComparer(filter, search).Check(item);

        [Fact]
        public void NamePatternIgnoresCaseUnlessTheSearchMatchesCase()
        {
            // A null filter, an empty FilterCriteria and an empty name pattern all let the default
            // file through.
            Assert.True(Check(null, File()));
            Assert.True(Check(new FilterCriteria(), File()));
            Assert.True(Check(new FilterCriteria { NameFilter = "" }, File()));
            Assert.True(Check(new FilterCriteria { NameFilter = "photo*" }, File()));
            // The pattern must match the whole name: "photo" without a wildcard rejects
            // "Photo.JPG".
            Assert.False(Check(new FilterCriteria { NameFilter = "photo" }, File()));
            Assert.False(Check(new FilterCriteria { NameFilter = "p?oto*" }, File()));
            // With CaseSensitive on, "Photo.*" matches the exact case, but "photo*" no longer
            // does.
            Assert.True(Check(new FilterCriteria { NameFilter = "Photo.*" }, File(), new SearchCriteria { CaseSensitive = true }));
            Assert.False(Check(new FilterCriteria { NameFilter = "photo*" }, File(), new SearchCriteria { CaseSensitive = true }));
            // Without a search, folders always pass the filter.
            Assert.True(Check(new FilterCriteria { NameFilter = "x*" }, Folder()));
        }

        [Fact]
        public void SizeAndPercentOperators()
        {
            FilterCriteria Size(FilterOperator op, ulong min, ulong? max = null) => new FilterCriteria { SizeOperator = op, MinSizeFilter = min, MaxSizeFilter = max };
            // Smaller and Larger are strict: a 500-byte file passes Smaller 501 and Larger 499 but
            // fails at 500 itself.
            Assert.True(Check(Size(FilterOperator.Smaller, 501), File()));
            Assert.False(Check(Size(FilterOperator.Smaller, 500), File()));
            Assert.True(Check(Size(FilterOperator.Equal, 500), File()));
            Assert.True(Check(Size(FilterOperator.Larger, 499), File()));
            Assert.False(Check(Size(FilterOperator.Larger, 500), File()));
            // Between includes its lower bound, so 500..600 accepts 500 and 501..600 rejects it.
            Assert.True(Check(Size(FilterOperator.Between, 500, 600), File()));
            Assert.False(Check(Size(FilterOperator.Between, 501, 600), File()));
            // An item with no size fails any size operator, even Equal 0; a missing percent fails
            // the same way.
            Assert.False(Check(Size(FilterOperator.Equal, 0), File(size: null)));

            FilterCriteria Percent(FilterOperator op, uint min) => new FilterCriteria { PercentReadOperator = op, MinPercentReadFilter = min };
            Assert.True(Check(Percent(FilterOperator.Smaller, 50), File(percent: 40)));
            Assert.False(Check(Percent(FilterOperator.Smaller, 40), File(percent: 40)));
            Assert.False(Check(Percent(FilterOperator.Equal, 100), File(percent: null)));
        }

        [Fact]
        public void ModifiedDateOperatorsCompareWholeDays()
        {
            FilterCriteria Date(FilterOperator op, int minDay, int? maxDay = null) => new FilterCriteria
            {
                ModifiedDateOperator = op,
                MinModDateFilter = new DateTime(2024, 5, minDay),
                MaxModDateFilter = maxDay.HasValue ? new DateTime(2024, 5, maxDay.Value) : (DateTime?)null
            };
            // Only the calendar day counts. With the file on the 6th, On 6 and Between 6..6 pass,
            // Before 6 and After 6 fail, and Before 7 and After 5 pass.
            Assert.True(Check(Date(FilterOperator.On, 6), File()));
            Assert.False(Check(Date(FilterOperator.On, 7), File()));
            Assert.True(Check(Date(FilterOperator.Before, 7), File()));
            Assert.False(Check(Date(FilterOperator.Before, 6), File()));
            Assert.True(Check(Date(FilterOperator.After, 5), File()));
            Assert.False(Check(Date(FilterOperator.After, 6), File()));
            Assert.True(Check(Date(FilterOperator.Between, 6, 6), File()));
            Assert.False(Check(Date(FilterOperator.Between, 1, 5), File()));
            var noDate = File();
            noDate.ModifiedTime = null;
            // Without a modified time the date filter rejects the item.
            Assert.False(Check(Date(FilterOperator.On, 6), noDate));
        }

        [Fact]
        public void GoodPartialAndSuspectFilesFollowTheirSwitches()
        {
            // The three kinds: good is 100% read with no flags, partial is 40% read, and repaired
            // carries the Deleted flag.
            var good = File();
            var partial = File(percent: 40);
            var repaired = File(flags: (uint)EItemProperties.Deleted);
            var all = new FilterCriteria();
            Assert.True(Check(all, good) && Check(all, partial) && Check(all, repaired));

            // Each switch hides only its own kind; the other two still pass.
            var noGood = new FilterCriteria { ShowGood = false };
            Assert.False(Check(noGood, good));
            Assert.True(Check(noGood, partial) && Check(noGood, repaired));

            var noPartial = new FilterCriteria { ShowPartial = false };
            Assert.False(Check(noPartial, partial));
            Assert.True(Check(noPartial, good) && Check(noPartial, repaired));

            var noSuspect = new FilterCriteria { ShowSuspect = false };
            Assert.False(Check(noSuspect, repaired));
            Assert.True(Check(noSuspect, good) && Check(noSuspect, partial));
        }

        [Fact]
        public void SignatureAndRepairableConditionFilters()
        {
            // Only the Checked flag set by itself counts as mismatched. Checked with Match is
            // matched, and Checked with NotSupported is unsupported.
            var matched = File(flags: (uint)(EItemProperties.Checked | EItemProperties.Match));
            var mismatched = File(flags: (uint)EItemProperties.Checked);
            var unsupported = File(flags: (uint)(EItemProperties.Checked | EItemProperties.NotSupported));
            var notChecked = File();

            FilterCriteria Sig(SignatureOption option) => new FilterCriteria { SignaturesFilter = option };
            Assert.True(Check(Sig(SignatureOption.CheckedAndMatched), matched));
            Assert.False(Check(Sig(SignatureOption.CheckedAndMatched), mismatched));
            Assert.True(Check(Sig(SignatureOption.CheckedAndMismatched), mismatched));
            Assert.False(Check(Sig(SignatureOption.CheckedAndMismatched), unsupported));
            Assert.True(Check(Sig(SignatureOption.NotSupported), unsupported));
            Assert.False(Check(Sig(SignatureOption.NotSupported), matched));
            // An unchecked file passes only the All option.
            Assert.False(Check(Sig(SignatureOption.CheckedAndMatched), notChecked));
            Assert.True(Check(Sig(SignatureOption.All), notChecked));

            // The repairable-condition filter requires the item to carry the given bit; other bits
            // such as Deleted alone do not satisfy it.
            var orphanFilter = new FilterCriteria { RepairableConditionFlagsFilter = (uint)EItemProperties.Orphan };
            Assert.True(Check(orphanFilter, File(flags: (uint)(EItemProperties.Orphan | EItemProperties.Deleted))));
            Assert.False(Check(orphanFilter, File(flags: (uint)EItemProperties.Deleted)));
            Assert.False(Check(orphanFilter, File()));
        }

        [Fact]
        public void SearchTypesAndExtensions()
        {
            var filter = new FilterCriteria();
            // A default SearchCriteria includes folders, sessions and files, and each Include
            // switch excludes its own type.
            Assert.True(Check(filter, Folder(), new SearchCriteria()));
            Assert.False(Check(filter, Folder(), new SearchCriteria { IncludeFolders = false }));
            Assert.False(Check(filter, Folder("Session"), new SearchCriteria { IncludeSessions = false }));
            Assert.False(Check(filter, File(), new SearchCriteria { IncludeFiles = false }));
            Assert.True(Check(filter, File(), new SearchCriteria { IncludeFolders = false, IncludeSessions = false }));

            // Extensions is a semicolon-separated list, and ".JPG" in it matches Photo.JPG.
            Assert.True(Check(filter, File(), new SearchCriteria { Extensions = ".png;.JPG" }));
            Assert.False(Check(filter, File(), new SearchCriteria { Extensions = ".png;.gif" }));
            // In a search, folders are held to the condition switches too.
            Assert.False(Check(new FilterCriteria { ShowGood = false }, Folder(), new SearchCriteria()));
        }
    }
}
