/*
 * Renders report data as localized plain text: a header holding filter or search settings, one
 * line per file item, directory totals and a footer. The constructor fixes the culture, time-zone
 * offset and string source, which is either a supplied function or the assembly's resource
 * strings. It then builds the flag-to-text tables, building the localized one and the tab-expanded
 * line format only after the string source is set. Item flags become short codes by testing each
 * table entry against the flag set, and byte counts are scaled to powers of 1024.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Threading;
using Norrelix.Models;
using Norrelix.ReportHelpers;
using Norrelix.Types;

namespace Norrelix.Reports
{
    public class TxtTextFormatter : ITextFormatter
    {
        /// <summary>
        /// Key-Value for extention and attribute in text representation
        /// </summary>
        private IDictionary<EItemProperties, string> AttributesDictionary;

        /// <summary>
        /// Key-Value for Excluding condition
        /// </summary>
        private IDictionary<EItemProperties, string> RepCondDictionary;

        /// <summary>
        /// Key-Value for Excluding condition
        /// </summary>
        private IDictionary<EItemProperties, string> RepCondFilterDictionary;

        /// <summary>
        /// Whole hours added to item modification times before display; the header also prints this
        /// value.
        /// </summary>
        private int timeZoneOffset = 0;

        /// <summary>
        /// Composite format for one file line, filled in the order time, size, attributes,
        /// signature, percent read, condition, status and name.
        /// </summary>
        string fileFormat = string.Empty;

        /// <summary>
        /// Culture whose date patterns FormatDate uses; when null, the thread's current culture is
        /// used instead.
        /// </summary>
        CultureInfo cultureInfo;

        /// <summary>
        /// Shown in the header after a "v" prefix.
        /// </summary>
        private string apiVersion = string.Empty;

        /// <summary>
        /// Provide access to retreve strings with culture info
        /// </summary>
        private Func<string, string> GetLocalizedString = null;

        /// <summary>
        /// Order matters: RepCondFilterDictionary and fileFormat both call GetLocalizedString, so
        /// they are built only after it is assigned, while the two code tables need no strings and
        /// come first.
        /// </summary>
        public TxtTextFormatter(CultureInfo cultureInfo, int timeZoneOffset, Func<string, string> stringsProvider = null, string version = "DEFAULT_VALUE")
        {
            // Preparing constant strings
            AttributesDictionary = PrepareAttributesDictionary();
            RepCondDictionary = PrepareRepCondDictionary();

            // We need to initialize API version number for catalog report details
            apiVersion = version;

            this.cultureInfo = cultureInfo;

            this.timeZoneOffset = timeZoneOffset;

            // Without a provider, the calling thread's UI culture is switched to the report
            // culture and is not restored afterwards.
            if (stringsProvider == null)
            {
                // Set language from host system and load the corresponding resource assembly
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
                // GetString without a culture argument picks the satellite resources by the
                // calling thread's CurrentUICulture at each call, which is why that culture is set
                // just above.
                ResourceManager resMgr =
                    new ResourceManager("Norrelix.Resources.SupportedLanguages", System.Reflection.Assembly.GetExecutingAssembly());
                GetLocalizedString = resMgr.GetString;
            }
            else
            {
                // A supplied provider is used as is and leaves the thread culture untouched.
                GetLocalizedString = stringsProvider;
            }

            RepCondFilterDictionary = PrepareRepCondFilterDictionary();

            // The resource text holds a backslash followed by t wherever a tab is wanted, and
            // Replace turns each such pair into a real tab.
            fileFormat = GetLocalizedString("IDS_FILE_TXT_FORMAT").Replace("\\t", "\t");
        }

        /// <summary>
        /// Two-character codes for repairable conditions in item lines; Rebuilt and Undeleted share
        /// "&lt;B", so an item with both flags gets "&lt;B" twice.
        /// </summary>
        private IDictionary<EItemProperties, string> PrepareRepCondDictionary()
        {
            return new Dictionary<EItemProperties, string>
            {
                { EItemProperties.Orphan, "<O" },
                { EItemProperties.Crosslinked, "<X" },
                { EItemProperties.AltStreamError, "<Z" },
                { EItemProperties.Deleted, "<D" },
                { EItemProperties.Rebuilt, "<B" },
                { EItemProperties.Undeleted, "<B" },
                { EItemProperties.Duplicate, "<P" }
            };
        }

        /// <summary>
        /// Localized names for the same condition flags, listed in the header when an
        /// excluded-condition filter is set.
        /// </summary>
        private IDictionary<EItemProperties, string> PrepareRepCondFilterDictionary()
        {
            return new Dictionary<EItemProperties, string>
            {
                { EItemProperties.Orphan, GetLocalizedString("IDS_REPORT_FILTER_EXCOND_ORPHAN") },
                { EItemProperties.Crosslinked, GetLocalizedString("IDS_REPORT_FILTER_EXCOND_XLINKED") },
                { EItemProperties.AltStreamError, GetLocalizedString("IDS_REPORT_FILTER_EXCOND_ALTSTRERR") },
                { EItemProperties.Deleted, GetLocalizedString("IDS_REPORT_FILTER_EXCOND_DELETED") },
                { EItemProperties.Rebuilt, GetLocalizedString("IDS_REPORT_FILTER_EXCOND_REBUILT") },
                { EItemProperties.Undeleted, GetLocalizedString("IDS_REPORT_FILTER_EXCOND_UNDELETED") },
                { EItemProperties.Duplicate, GetLocalizedString("IDS_REPORT_FILTER_EXCOND_DUPLICATE") }
            };
        }

        /// <summary>
        /// Two-character codes for file attributes and stream kinds in item lines.
        /// </summary>
        private IDictionary<EItemProperties, string> PrepareAttributesDictionary()
        {
            return new Dictionary<EItemProperties, string>
            {
                { EItemProperties.MsAttribArchive, "<A" },
                { EItemProperties.MsAttribHidden, "<H" },
                { EItemProperties.MsAttribReadOnly, "<R" },
                { EItemProperties.MsAttribSystem, "<S" },
                { EItemProperties.Compressed, "<C" },
                { EItemProperties.Encrypted, "<E" },
                { EItemProperties.SymLink, "<L" },
                { EItemProperties.MacStreams, "<M" },
                { EItemProperties.AltStreams, "<T" }
            };
        }

        /// <summary>
        /// Converts EItemProperties flag in string
        /// </summary>
        /// <param name="eFlags"></param>
        /// <param name="dict"></param>
        /// <returns></returns>
        private string DecodeFlags(EItemProperties eFlags, IDictionary<EItemProperties, string> dict, string separator = "")
        {

            // Every table entry whose flag bits are all set in eFlags adds its text, and the texts
            // are joined with separator in the dictionary's enumeration order. For example, Hidden
            // plus ReadOnly against AttributesDictionary gives "<H" and "<R" with nothing between
            // them, and no match gives an empty string.
            IList<string> listResult = new List<string>();

            foreach (KeyValuePair<EItemProperties, string> entry in dict)
            {
                if (eFlags.HasFlag(entry.Key))
                {
                    listResult.Add(entry.Value);
                }
            }

            return string.Join(separator, listResult);
        }

        /// <summary>
        /// Converts bytes to most appropriate precision
        /// </summary>
        /// <param name="byteCount"></param>
        /// <returns></returns>
        private string BytesToString(ulong byteCount)
        {
            // Sizing suffixes
            string[] suf = new string[] { GetLocalizedString("IDS_REPORT_FILESIZEUNIT_BYTES"), GetLocalizedString("IDS_REPORT_FILESIZEUNIT_KB"), GetLocalizedString("IDS_REPORT_FILESIZEUNIT_MB"), GetLocalizedString("IDS_REPORT_FILESIZEUNIT_GB"), "TB", "PB", "EB" }; //Longs run out around EB
            // Zero is handled here because the log of zero is negative infinity, which
            // Convert.ToInt32 below cannot convert.
            if (byteCount == 0)
                return string.Format("0 {0}", suf[0]);
            // place is the largest power of 1024 not above the count. For example, 1536 bytes
            // gives a log of about 1.058, so place 1 (KB), and num 1536 / 1024 = 1.5. Units from
            // TB up are fixed English text.
            int place = Convert.ToInt32(Math.Floor(Math.Log(byteCount, 1024)));
            double num = Math.Round(byteCount / Math.Pow(1024, place), 2);
            // num.ToString() uses the thread's current culture, so the decimal separator follows
            // it rather than cultureInfo.
            return string.Format("{0} {1}", num.ToString(), suf[place]);
        }

        /// <summary>
        /// Adds directory total size information to string using 
        /// given number format
        /// </summary>
        /// <param name="counter"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public string GenerateDirInfoString(uint counter, ulong size)
        {
            // The leading CRLF puts the totals on a new line. For example, 3 files and 2048 bytes
            // give "3", the files label, two tabs, "2" with the KB unit, then the data label.
            return string.Format("\r\n{0} {1}\t\t{2} {3}", counter, GetLocalizedString("IDS_REPORT_DIRSECT_FILES"), BytesToString(size), GetLocalizedString("IDS_REPORT_DIRSECT_DATA"));
        }

        /// <summary>
        /// Converts ReportItem class object to human readable text
        /// </summary>
        /// <param name="reportItem"></param>
        /// <returns>Human readable text</returns>
        public string ReportItemToString(ReportItem reportItem)
        {
            // Only an item whose Type is exactly "File" gets the full column line; any other item
            // is written as its bare name.
            if (reportItem.Type.Equals("File"))
            {
                StringBuilder sb = new StringBuilder();

                // Report condition
                string signature = string.Empty;

                string attributes = string.Empty;
                string condition = string.Empty;

                bool isRepaired = false;

                // Setting flags
                if (reportItem.Flags.HasValue)
                {
                    EItemProperties eProp;

                    // Flags is cast straight to the flag enum, so its bits are read as
                    // EItemProperties values.
                    eProp = (EItemProperties)reportItem.Flags;
                    // A signature code appears only when Checked is set: Match gives "<F",
                    // otherwise NotSupported gives "<U", otherwise "<N".
                    if (eProp.HasFlag(EItemProperties.Checked))
                    {
                        if (eProp.HasFlag(EItemProperties.Match))
                        {
                            signature += "<F";
                        }
                        else if (eProp.HasFlag(EItemProperties.NotSupported))
                        {
                            signature += "<U";
                        }
                        else
                        {
                            signature += "<N";
                        }
                    }
                    // Any one of the seven condition flags marks the item repaired, which picks
                    // the repaired status over good unless the read was partial.
                    isRepaired = (eProp & (EItemProperties.Orphan | EItemProperties.Deleted | EItemProperties.Crosslinked |
                                            EItemProperties.AltStreamError | EItemProperties.Rebuilt | EItemProperties.Undeleted | EItemProperties.Duplicate)) != 0;

                    // Attribute and condition codes are decoded only when Flags has a value;
                    // otherwise both stay empty strings.
                    attributes = DecodeFlags(eProp, AttributesDictionary);
                    condition = DecodeFlags(eProp, RepCondDictionary);
                }

                string status;
                // A percentage below 100 means partial, except 255, which is left out of the test.
                // Null, 100 and 255 fall through to repaired or good. For example, 42 gives
                // partial even when repair flags are set.
                if (reportItem.PercentRead != null && reportItem.PercentRead < 100 && reportItem.PercentRead != 255)
                {
                    status = GetLocalizedString("IDS_REPORT_COND_PARTIAL");
                }
                else
                {
                    status = isRepaired ? GetLocalizedString("IDS_REPORT_COND_REPAIRED") : GetLocalizedString("IDS_REPORT_COND_GOOD");
                }

                // Numbers follow the thread's current culture, while the date goes through
                // FormatDate with cultureInfo after being shifted by timeZoneOffset hours. A
                // missing time passes null, which formats as an empty slot.
                sb.AppendFormat(CultureInfo.CurrentCulture, fileFormat,
                        // Modified time
                        reportItem.ModifiedTime.HasValue ? FormatDate(reportItem.ModifiedTime.Value.AddHours(timeZoneOffset), "g") : null,
                        // File size
                        reportItem.Size,
                        // Attribute attrib
                        attributes,
                        // File signature
                        signature,
                        // Read
                        reportItem.PercentRead,
                        // Condition
                        condition,
                        // Status
                        status,
                        // Name
                        reportItem.Name);

                return sb.ToString();
            }
            else
            {
                return reportItem.Name;
            }
        }

        /// <summary>
        /// Makes report footer in human readable text
        /// </summary>
        /// <param name="reportData"></param>
        /// <param name="footerType">false = normal footer, true = filtered footer</param>
        /// <returns>Report footer</returns>
        public string GetReportFooter(ReportDataSummary reportData, bool footerType)
        {
            // The footer opens with an empty line. Slot 0 of the template gets an empty string,
            // and slots 1 to 6 get the good, repaired and I/O-error file counts, each followed by
            // its byte total scaled by BytesToString.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine();

            // NormalPart
            string normalFooterTemplate = GetLocalizedString("IDS_REPORT_FOOTER_NORMAL_TEMPLATE");

            sb.AppendFormat(CultureInfo.CurrentCulture, normalFooterTemplate, string.Empty, reportData.GoodFiles, BytesToString(reportData.GoodBytes), reportData.RepairedFiles, BytesToString(reportData.RepairedBytes), reportData.IOErrFiles, BytesToString(reportData.IOErrBytes));

            return sb.ToString();
        }

        private string GetVersionString()
        {
            return "v" + apiVersion;
        }

        /// <summary>
        /// Generates date in report header format
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        private string FormatDate(DateTime dateTime, string format = "g")
        {
            // "g" yields the culture's short date plus short time and "d" only its short date.
            return dateTime.ToString(format, cultureInfo != null? cultureInfo.DateTimeFormat : CultureInfo.CurrentCulture.DateTimeFormat);
        }

        /// <summary>
        /// Converts report header to human readable text
        /// </summary>
        /// <param name="reportHeader">Report header</param>
        /// <param name="dirReport">Is directory report?</param>
        /// <returns>Report header as human readable text</returns>
        public string GetReportHeader(DRReportDNC.ReportHeader reportHeader, ulong reportFileSize, FilterCriteria filterCriteria, bool dirReport = false, SearchCriteria searchCriteria = null)
        {
            StringBuilder sb = new StringBuilder();

            // The template receives eleven values in this order: version, offset hours, current
            // local time, customer, job, volume, scaled report size, creation time, filter block,
            // search block and current year. Without search criteria, slot 8 gets the filter block
            // and slot 9 stays empty; with them it is the other way round. Created is read as a
            // UTC file time and shown without the offset.
            string headerTemplate = GetLocalizedString("IDS_REPORT_HEADER_TEMPLATE");

            // Generating header and skeleton for filter settings
            sb.AppendFormat(headerTemplate, GetVersionString(),
                                         timeZoneOffset,
                                         FormatDate(DateTime.Now, "g"),
                                         reportHeader.Customer,
                                         reportHeader.JobName,
                                         reportHeader.VolumeName,
                                         BytesToString(reportFileSize),
                                         FormatDate(DateTime.FromFileTimeUtc(reportHeader.Created), "g"),
                                         searchCriteria == null ? PrintFilterSettings(filterCriteria) : string.Empty,
                                         searchCriteria == null ? string.Empty : PrintSearchSettings(filterCriteria, searchCriteria),
                                         DateTime.Now.Year);

            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// Generates filter settings as human readable text
        /// </summary>
        /// <param name="filterType"></param>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        private string GetFilterString(FilterOperator fOperator, ulong? minValue, ulong? maxValue)
        {
            // The operator decides which values must be present: Equal, Smaller and Larger read
            // only minValue, while Between reads both. Reading Value on an empty nullable throws
            // InvalidOperationException. Ignore and any other operator print the ignore text. For
            // example, Between with 10 and 20 prints the between label and "10 - 20".
            string result = null;

            switch (fOperator)
            {
                case FilterOperator.Equal:
                    result = string.Format("{0} {1}", GetLocalizedString("IDS_REPORT_COMP_EQUAL"), minValue.Value);
                    break;

                case FilterOperator.Smaller:
                    result = string.Format("{0} {1}", GetLocalizedString("IDS_REPORT_COMP_SMALLER"), minValue.Value);
                    break;

                case FilterOperator.Larger:
                    result = string.Format("{0} {1}", GetLocalizedString("IDS_REPORT_COMP_LARGER"), minValue.Value);
                    break;

                case FilterOperator.Between:
                    result = string.Format("{0} {1} - {2}", GetLocalizedString("IDS_REPORT_COMP_BETWEEN"), minValue.Value, maxValue.Value);
                    break;

                case FilterOperator.Ignore:
                default:
                    result = GetLocalizedString("IDS_REPORT_IGNORE");
                    break;
            }

            return result;
        }

        /// <summary>
        /// Generates filter condition text for modified time value
        /// </summary>
        /// <param name="operator"></param>
        /// <param name="minDateTime"></param>
        /// <param name="maxDateTime"></param>
        /// <returns></returns>
        private String GetModifiedDateFilterString(FilterOperator fOperator, DateTime? minDateTime, DateTime? maxDateTime)
        {
            string result = string.Empty;

            // A date operator with no start date returns an empty string here, so Value below is
            // never read while null; Ignore skips this guard and prints the ignore text.
            if (fOperator != FilterOperator.Ignore && minDateTime == null)
            {
                return result;
            }

            switch (fOperator)
            {
                case FilterOperator.On:
                    result = GetLocalizedString("IDS_REPORT_DATECOMP_ON") + " " + FormatDate(minDateTime.Value,"d");
                    break;

                case FilterOperator.Before:
                    result = GetLocalizedString("IDS_REPORT_DATECOMP_BEFORE") + " " + FormatDate(minDateTime.Value, "d");
                    break;

                case FilterOperator.After:
                    result = GetLocalizedString("IDS_REPORT_DATECOMP_AFTER") + " " + FormatDate(minDateTime.Value, "d");
                    break;

                case FilterOperator.Between:
                    // Between without an end date leaves the result empty.
                    if (maxDateTime != null)
                    {
                        result = GetLocalizedString("IDS_REPORT_COMP_BETWEEN") + " " + FormatDate(minDateTime.Value, "d") + " - " + FormatDate(maxDateTime.Value, "d");
                    }
                    break;

                case FilterOperator.Ignore:
                default:
                    result = GetLocalizedString("IDS_REPORT_IGNORE");
                    break;
            }

            return result;
        }

        /// <summary>
        /// Generates filter setting report body
        /// </summary>
        /// <param name="filterCriteria"></param>
        /// <returns></returns>
        private string PrintFilterSettings(FilterCriteria filterCriteria)
        {
            // The block opens with its label and a blank line. Null criteria print the no-filter
            // text, and anything else prints a heading plus seven label and value rows.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(GetLocalizedString("IDS_REPORT_LABEL_FILTERSET"));
            sb.AppendLine();

            if (filterCriteria == null)
            {
                sb.AppendLine(GetLocalizedString("IDS_REPORT_FILTER_NOFILTER"));
            }
            else
            {
                // Slot 0 is the heading, and each row after it is a tab, a label, a tab and a
                // value, ending in CRLF.
                string filterFormat = "{0}\r\n" +
                                      "\t{1}\t{2}\r\n" +
                                      "\t{3}\t{4}\r\n" +
                                      "\t{5}\t{6}\r\n" +
                                      "\t{7}\t{8}\r\n" +
                                      "\t{9}\t{10}\r\n" +
                                      "\t{11}\t{12}\r\n" +
                                      "\t{13}\t{14}\r\n";

                // Good and partial each add a trailing space, while repaired, added last, adds
                // none. So good plus repaired reads as the two names with one space between them,
                // and no selection leaves the text empty.
                string condition = "";
                if (filterCriteria.ShowGood)
                    condition += GetLocalizedString("IDS_REPORT_FILTER_COND_GOOD") + " ";

                if (filterCriteria.ShowPartial)
                    condition += GetLocalizedString("IDS_REPORT_FILTER_COND_PARTIAL") + " ";

                if (filterCriteria.ShowSuspect)
                    condition += GetLocalizedString("IDS_REPORT_FILTER_COND_REPAIRED");

                // An empty name filter shows "*". A zero excluded-condition mask prints the ignore
                // text; any other mask is decoded into localized names joined by ", ".
                sb.AppendFormat(filterFormat, GetLocalizedString("IDS_REPORT_FILTER_LABEL"), // `Filter settings:`
                        GetLocalizedString("IDS_REPORT_FILTER_NAME_LABEL"), // `Name filter:`  
                        string.IsNullOrEmpty(filterCriteria.NameFilter) ? "*" : filterCriteria.NameFilter,
                        GetLocalizedString("IDS_REPORT_FILTER_DATES_LABEL"),
                        GetModifiedDateFilterString(filterCriteria.ModifiedDateOperator, filterCriteria.MinModDateFilter, filterCriteria.MaxModDateFilter),
                        GetLocalizedString("IDS_REPORT_FILTER_SIZE_LABEL"),
                        GetFilterString(filterCriteria.SizeOperator, filterCriteria.MinSizeFilter, filterCriteria.MaxSizeFilter),
                        GetLocalizedString("IDS_REPORT_FILTER_SHOW_CONDITION_LABEL"),
                        condition,
                        GetLocalizedString("IDS_REPORT_FILTER_PERCENT_LABEL"),
                        GetFilterString(filterCriteria.PercentReadOperator, filterCriteria.MinPercentReadFilter, filterCriteria.MaxPercentReadFilter),
                        GetLocalizedString("IDS_REPORT_FILTER_SHOW_EXCONDITION_LABEL"),
                        filterCriteria.RepairableConditionFlagsFilter != 0 ? DecodeFlags((EItemProperties)filterCriteria.RepairableConditionFlagsFilter, RepCondFilterDictionary, ", ") : GetLocalizedString("IDS_REPORT_IGNORE"),
                        GetLocalizedString("IDS_REPORT_FILTER_SHOW_FILSIG_LABEL"),
                        GetFileSignatureString(filterCriteria.SignaturesFilter));
            }

            // This trailing blank line separates the block from what follows in the header.
            sb.AppendLine();

            return sb.ToString();
        }

        private string GetFileSignatureString(SignatureOption signaturesFilter)
        {
            // All, and any option not listed, print the "all" text.
            switch (signaturesFilter)
            {
                case SignatureOption.CheckedAndMatched:
                    {
                        return GetLocalizedString("IDS_REPORT_FILTER_FILSIG_MATCHED");
                    }
                case SignatureOption.CheckedAndMismatched:
                    {
                        return GetLocalizedString("IDS_REPORT_FILTER_FILSIG_MISMATCHED");
                    }
                case SignatureOption.NotSupported:
                    {
                        return GetLocalizedString("IDS_REPORT_FILTER_FILSIG_NOTSUPPORTED");
                    }
                case SignatureOption.All:
                default:
                    {
                        return GetLocalizedString("IDS_REPORT_ALL");
                    }
            }
        }

        /// <summary>
        /// Generates search setting report body
        /// </summary>
        /// <param name="searchCriteria"></param>
        /// <returns></returns>
        private string PrintSearchSettings(FilterCriteria filterCriteria, SearchCriteria searchCriteria)
        {
            // The block opens with its label and a blank line. It then holds a heading, a
            // match-case row, a bare line naming what is searched, and eight label and value rows.
            // filterCriteria is read without a null check here, so it must not be null.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(GetLocalizedString("IDS_REPORT_LABEL_SEARCHSET"));
            sb.AppendLine();

            if (searchCriteria == null)
            {
                sb.AppendLine(GetLocalizedString("IDS_REPORT_SEARCH_NOSEARCH"));
            }
            else
            {
                string searchFormat = "{0}\r\n" +
                                      "\t{1}\t{2}\r\n" +
                                      "\t{3}\r\n" +
                                      "\t{4}\t{5}\r\n" +
                                      "\t{6}\t{7}\r\n" +
                                      "\t{8}\t{9}\r\n" +
                                      "\t{10}\t{11}\r\n" +
                                      "\t{12}\t{13}\r\n" +
                                      "\t{14}\t{15}\r\n" +
                                      "\t{16}\t{17}\r\n" +
                                      "\t{18}\t{19}\r\n";

                // The text is built exactly as in PrintFilterSettings.
                string condition = "";
                if (filterCriteria.ShowGood)
                    condition += GetLocalizedString("IDS_REPORT_FILTER_COND_GOOD") + " ";

                if (filterCriteria.ShowPartial)
                    condition += GetLocalizedString("IDS_REPORT_FILTER_COND_PARTIAL") + " ";

                if (filterCriteria.ShowSuspect)
                    condition += GetLocalizedString("IDS_REPORT_FILTER_COND_REPAIRED");


                // Case sensitivity prints the localized on or off word, and an empty extension
                // list prints the ignore text.
                string matchCase = searchCriteria.CaseSensitive ? GetLocalizedString("IDS_REPORT_ON") : GetLocalizedString("IDS_REPORT_OFF");
                string extensionFilter = string.IsNullOrEmpty(searchCriteria.Extensions) ? GetLocalizedString("IDS_REPORT_IGNORE") : searchCriteria.Extensions;

                // What we searching for?
                string whatWeSearch = GetLocalizedString("IDS_REPORT_ALL");

                // Exactly one of files, folders or sessions picks the matching "only" text;
                // two pick the pair below, and all three keep "all".
                if (searchCriteria.IncludeFiles && !searchCriteria.IncludeFolders && !searchCriteria.IncludeSessions)
                {
                    // The "all" text set above also stays when none of the three kinds is
                    // selected.
                    whatWeSearch = GetLocalizedString("IDS_REPORT_FILES_ONLY");
                }
                else if (searchCriteria.IncludeFolders && !searchCriteria.IncludeFiles && !searchCriteria.IncludeSessions)
                {
                    whatWeSearch = GetLocalizedString("IDS_REPORT_FOLDERS_ONLY");
                }
                else if (searchCriteria.IncludeSessions && !searchCriteria.IncludeFiles && !searchCriteria.IncludeFolders)
                {
                    whatWeSearch = GetLocalizedString("IDS_REPORT_SESSIONS_ONLY");
                }
                else if(searchCriteria.IncludeFiles && searchCriteria.IncludeFolders && !searchCriteria.IncludeSessions)
                {
                    whatWeSearch = GetLocalizedString("IDS_REPORT_FILES_AND_FOLDERS");
                }
                else if (searchCriteria.IncludeFiles && searchCriteria.IncludeSessions && !searchCriteria.IncludeFolders)
                {
                    whatWeSearch = GetLocalizedString("IDS_REPORT_FILES_AND_SESSIONS");
                }
                else if (searchCriteria.IncludeFolders && searchCriteria.IncludeSessions && !searchCriteria.IncludeFiles)
                {
                    whatWeSearch = GetLocalizedString("IDS_REPORT_FOLDERS_AND_SESSIONS");
                }

                // The name, date, size, condition, percent, excluded-condition and signature rows
                // match PrintFilterSettings; match case, the search targets and extensions are
                // added here.
                sb.AppendFormat(searchFormat, GetLocalizedString("IDS_REPORT_SEARCH_LABEL"), // `Search settings:` 
                        GetLocalizedString("IDS_REPORT_MATCH_CASE_LABEL"), // Match case:
                        matchCase,
                        whatWeSearch,
                        GetLocalizedString("IDS_REPORT_FILTER_NAME_LABEL"),  // `Name filter:` 
                        string.IsNullOrEmpty(filterCriteria.NameFilter) ? "*" : filterCriteria.NameFilter,
                        GetLocalizedString("IDS_REPORT_SEARCH_EXTENSIONS_LABEL"),
                        extensionFilter,
                        GetLocalizedString("IDS_REPORT_FILTER_DATES_LABEL"),
                        GetModifiedDateFilterString(filterCriteria.ModifiedDateOperator, filterCriteria.MinModDateFilter, filterCriteria.MaxModDateFilter),
                        GetLocalizedString("IDS_REPORT_FILTER_SIZE_LABEL"),
                        GetFilterString(filterCriteria.SizeOperator, filterCriteria.MinSizeFilter, filterCriteria.MaxSizeFilter),
                        GetLocalizedString("IDS_REPORT_FILTER_SHOW_CONDITION_LABEL"),
                        condition,
                        GetLocalizedString("IDS_REPORT_FILTER_PERCENT_LABEL"),
                        GetFilterString(filterCriteria.PercentReadOperator, filterCriteria.MinPercentReadFilter, filterCriteria.MaxPercentReadFilter),
                        GetLocalizedString("IDS_REPORT_FILTER_SHOW_EXCONDITION_LABEL"),
                        filterCriteria.RepairableConditionFlagsFilter != 0 ? DecodeFlags((EItemProperties)filterCriteria.RepairableConditionFlagsFilter, RepCondFilterDictionary, ", ") : GetLocalizedString("IDS_REPORT_IGNORE"),
                        GetLocalizedString("IDS_REPORT_FILTER_SHOW_FILSIG_LABEL"),
                        GetFileSignatureString(filterCriteria.SignaturesFilter));
            }
            sb.AppendLine();

            return sb.ToString();
        }
    }
}
