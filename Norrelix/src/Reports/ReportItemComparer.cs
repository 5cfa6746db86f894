/*
 * Decides whether a single report item passes the active filter and the optional search settings.
 * The text export stream uses it as its item validator. Check runs a fixed chain of tests (type,
 * name wildcard, extension list, modified date, size, percent read, file status, signature flags,
 * repairable-condition flags) and rejects at the first test that fails. Both criteria objects are
 * captured at construction and are only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Norrelix.Models;
using Norrelix.Types;

namespace Norrelix.Reports
{
    public class ReportItemComparer
    {
        private FilterCriteria filterCriteria;
        /// <summary>
        /// May be null; every helper treats null as meaning there is no search restriction.
        /// </summary>
        private SearchCriteria searchCriteria;

        /// <summary>
        /// Mask of the repairable conditions. RepairableConditionFlagsFilter is intersected with
        /// the item's flags limited to this mask, so filter bits outside the mask can never produce
        /// a match.
        /// </summary>
        private readonly EItemProperties repCondMask = EItemProperties.Orphan | EItemProperties.Deleted | EItemProperties.Crosslinked |
            EItemProperties.AltStreamError | EItemProperties.Rebuilt | EItemProperties.Undeleted | EItemProperties.Duplicate;

        public ReportItemComparer(FilterCriteria filterCrit, SearchCriteria searchCrit = null)
        {
            this.filterCriteria = filterCrit;
            this.searchCriteria = searchCrit;
        }

        public bool Check(ReportItem reportItem)
        {
            // With no filter the item is accepted, even if search criteria were supplied.
            if (filterCriteria == null)
            {
                return true;
            }
            // Without a search, directories, sessions and any other non-file items skip every
            // remaining test.
            if (searchCriteria == null && !reportItem.Type.Equals("File"))
            {
                return true;
            }
            if (!CheckType(reportItem.Type))
            {
                return false;
            }
            if (!CheckName(reportItem.Name))
            {
                return false;
            }
            if (!CheckExtension(reportItem.Name))
            {
                return false;
            }
            if(filterCriteria.ModifiedDateOperator != FilterOperator.Ignore)
            {
                // The item's time is converted to local time and cut to its date, so the bounds
                // are compared as whole local days. An item with no modified time fails whenever a
                // date operator is set.
                if (!reportItem.ModifiedTime.HasValue || !CheckModifiedDateCriteria(reportItem.ModifiedTime.Value.ToLocalTime().Date))
                {
                    return false;
                }
            }
            if (filterCriteria.SizeOperator != FilterOperator.Ignore)
            {
                // Only files with a size can pass. Folders, sessions and files without a size are
                // rejected while a size operator is active. A missing min or max bound counts as
                // 0.
                if (!reportItem.Type.Equals("File") ||
                    (reportItem.Size == null || !CheckValueCriteria(reportItem.Size.Value, filterCriteria.SizeOperator,
                        filterCriteria.MinSizeFilter ?? 0,
                        filterCriteria.MaxSizeFilter ?? 0)))
                {
                    return false;
                }
            }

            // Same rules as for size, applied to the read percentage. For example, Larger with a
            // minimum of 90 keeps files read from 91 to 100 percent.
            if (filterCriteria.PercentReadOperator != FilterOperator.Ignore)
            {
                if (!reportItem.Type.Equals("File") ||
                    (reportItem.PercentRead == null || !CheckValueCriteria(reportItem.PercentRead.Value, filterCriteria.PercentReadOperator,
                        filterCriteria.MinPercentReadFilter ?? 0,
                        filterCriteria.MaxPercentReadFilter ?? 0)))
                {
                    return false;
                }
            }
            // A file must fall into at least one of the status categories that are switched on.
            if (reportItem.Type.Equals("File"))
            {
                if (!CheckFileStatusCriteria(
                    (EItemProperties)(reportItem.Flags ?? 0),
                    reportItem.PercentRead ?? 0,
                    reportItem.Size))
                {
                        return false;
                }
            }
            else
            {
                // Only reachable with search criteria. A non-file item passes here only when good,
                // suspect and partial items are all shown.
                if (!filterCriteria.ShowSuspect || !filterCriteria.ShowPartial || !filterCriteria.ShowGood)
                {
                    return false;
                }
            }
            if(filterCriteria.SignaturesFilter != SignatureOption.All)
            {
                // Any option other than All requires flags, so items without flags are dropped.
                if (!reportItem.Flags.HasValue || !CheckSIGCriteria((EItemProperties)reportItem.Flags.Value))
                {
                    return false;
                }
            }
            if (filterCriteria.RepairableConditionFlagsFilter > 0)
            {
                // For example, a filter holding only the Deleted bit keeps an item flagged Deleted
                // and Orphan, but drops an item flagged Orphan alone.
                if (!reportItem.Flags.HasValue || (filterCriteria.RepairableConditionFlagsFilter & (reportItem.Flags.Value & (uint)repCondMask)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only consulted when search criteria exist. Type strings other than File, Directory and
        /// Session always pass.
        /// </summary>
        private bool CheckType(string type)
        {
            bool ok = true;
            if (searchCriteria != null)
            {
                if (type.Equals("File") && !searchCriteria.IncludeFiles)
                {
                    ok = false;
                }
                else if (type.Equals("Directory") && !searchCriteria.IncludeFolders)
                {
                    ok = false;
                }
                else if (type.Equals("Session") && !searchCriteria.IncludeSessions)
                {
                    ok = false;
                }
            }
            return ok;
        }

        private bool CheckName(string name)
        {
            if (string.IsNullOrEmpty(filterCriteria.NameFilter) || filterCriteria.NameFilter.Equals("*"))
            {
                return true;
            }

            // Comparison is case-insensitive unless the search criteria ask for case sensitivity;
            // without search criteria it is always case-insensitive.
            var nameFilter = (searchCriteria != null && searchCriteria.CaseSensitive) ? filterCriteria.NameFilter : filterCriteria.NameFilter.ToLowerInvariant();
            var itemName = (searchCriteria != null && searchCriteria.CaseSensitive) ? name : name.ToLowerInvariant();

            // Only * is a wildcard. Everything else is regex-escaped, the escaped \* is turned
            // back into .*, and the pattern is anchored at both ends. For example, "rep*.doc"
            // becomes ^rep.*\.doc$, which matches "report.doc" but not "report.docx"; a ? is
            // matched literally.
            var match = "^" + Regex.Escape(nameFilter).Replace("\\*", ".*") + "$";
            return Regex.Match(itemName, match).Success;
        }

        private bool CheckExtension(string name)
        {
            bool ok = true;
            if (searchCriteria != null && !string.IsNullOrEmpty(searchCriteria.Extensions))
            {
                // A semicolon-separated list, compared case-insensitively with Path.GetExtension.
                // That result includes the leading dot, so an entry "txt" never matches while
                // ".txt" does. A name without an extension yields an empty string, which matches
                // only when the list holds an empty entry, such as one left by a trailing
                // semicolon.
                List<string> extensions = searchCriteria.Extensions.ToLowerInvariant().Split(';').ToList();
                var extensionCrit = Path.GetExtension(name).ToLowerInvariant();
                if (!extensions.Contains(extensionCrit))
                {
                    ok = false;
                }
            }
            return ok;
        }

        /// <summary>
        /// Before, On and After compare only with MinModDateFilter. With no minimum date, every
        /// item passes whatever the operator. Between also needs MaxModDateFilter and includes both
        /// ends; if the maximum is missing, everything passes. Operators not listed here also pass.
        /// </summary>
        private bool CheckModifiedDateCriteria(DateTime modifiedTime)
        {
            if (filterCriteria.MinModDateFilter.HasValue)
            {
                switch (filterCriteria.ModifiedDateOperator)
                {
                    case FilterOperator.Before:
                        if (modifiedTime.CompareTo(filterCriteria.MinModDateFilter) >= 0)
                        {
                            return false;
                        }
                        break;
                    case FilterOperator.On:
                        if (modifiedTime.CompareTo(filterCriteria.MinModDateFilter) != 0)
                        {
                            return false;
                        }
                        break;
                    case FilterOperator.After:
                        if (modifiedTime.CompareTo(filterCriteria.MinModDateFilter) <= 0)
                        {
                            return false;
                        }
                        break;
                    case FilterOperator.Between:
                        if (filterCriteria.MaxModDateFilter.HasValue)
                        {
                            if (modifiedTime.CompareTo(filterCriteria.MinModDateFilter) < 0 || modifiedTime.CompareTo(filterCriteria.MaxModDateFilter) > 0)
                            {
                                return false;
                            }
                        }
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Smaller, Equal and Larger use only minFilter, and Between includes both bounds. For
        /// example, a value of 500 passes Between 100..500 but fails Smaller 500. Any other
        /// operator passes.
        /// </summary>
        private bool CheckValueCriteria(ulong value, FilterOperator filterOperator, ulong minFilter, ulong maxFilter)
        {
            switch (filterOperator)
            {
                case FilterOperator.Smaller:
                    {
                        if (value < minFilter)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                case FilterOperator.Equal:
                    {
                        if (value == minFilter)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                case FilterOperator.Between:
                    {
                        if (value >= minFilter && value <= maxFilter)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                case FilterOperator.Larger:
                    {
                        if (value > minFilter)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                default:
                    {
                        return true;
                    }
            }
        }

        /// <summary>
        /// A file is rejected only if it fits none of three categories. Good: ShowGood is set, the
        /// file is read to 100 percent and has no repair indication. Suspect: ShowSuspect is set,
        /// an indication is present and the file is read to 100 percent. Partial: ShowPartial is
        /// set, the file is read to less than 100 percent and its size is above zero. For example,
        /// a file at 80 percent with size 0 or a null size fits none of them and fails.
        /// </summary>
        private bool CheckFileStatusCriteria(EItemProperties flags, byte percentRead, ulong? size)
        {
            bool hasIndication = (flags & (EItemProperties.Orphan | EItemProperties.Deleted | EItemProperties.Crosslinked |
                EItemProperties.AltStreamError | EItemProperties.Rebuilt | EItemProperties.Undeleted | EItemProperties.Duplicate)) != 0;

            if ((!filterCriteria.ShowGood || percentRead != 100 || hasIndication) &&
                (!(filterCriteria.ShowSuspect && hasIndication) || percentRead != 100) &&
                (!(filterCriteria.ShowPartial && percentRead < 100 && size > 0)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only items with the Checked flag can pass. NotSupported keeps unsupported items,
        /// CheckedAndMatched keeps matched items, and CheckedAndMismatched keeps items that are
        /// neither matched nor unsupported. Any other option yields false here.
        /// </summary>
        private bool CheckSIGCriteria(EItemProperties flags)
        {
            bool ok = false;
            if (flags.HasFlag(EItemProperties.Checked))
            {
                if ((filterCriteria.SignaturesFilter == SignatureOption.NotSupported && flags.HasFlag(EItemProperties.NotSupported)) ||
                    (filterCriteria.SignaturesFilter == SignatureOption.CheckedAndMatched && flags.HasFlag(EItemProperties.Match)) ||
                    (filterCriteria.SignaturesFilter == SignatureOption.CheckedAndMismatched && !flags.HasFlag(EItemProperties.Match) &&
                     !flags.HasFlag(EItemProperties.NotSupported)))
                {
                    ok = true;
                }
            }
            return ok;
        }
    }
}
