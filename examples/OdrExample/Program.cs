/*
 * Builds or dumps a report file from the command line. With "create", it walks a folder on disk
 * depth-first and writes one node per entry under a single session step node. It then saves the
 * report and prints the file and folder totals from its header. With "export", it opens an
 * existing report through ReportHandler, which picks the reader from the file's format version. It
 * then streams the report's text rendering, optionally limited by a name filter, into a file. Bad
 * arguments print a usage line and exit with code 2, and success exits with 0.
 */
using System;
using System.Globalization;
using System.IO;
using DRReportDNC;
using Norrelix.Models;
using Norrelix.Reports;
using Norrelix.Streams;
using Norrelix.Types;

// create <folder> <report file>: writes a report of a folder on disk.
// export <report file> <text file> [name filter]: writes the report's whole text report.
if (args.Length >= 3 && args[0] == "create")
{
    // The report constructor takes a folder and a file name separately, so the path is made
    // absolute first and then split into both parts.
    var reportPath = Path.GetFullPath(args[2]);
    using var report = new Report(Path.GetDirectoryName(reportPath), Path.GetFileName(reportPath),
        new ReportCreateParams { ApplicationName = "OdrExample", VolumeName = args[1] }, overwriteExisting: true);
    // The session is created as a step node with no parent, and every entry written by AddFolder
    // hangs below it.
    var session = report.CreateStepNode(null, NodeType.Session);
    session.SetProperty(PropertyTag.Name, "\\");
    session.Save();
    // The DirectoryInfo is built from args[1], the same string stored as the header's VolumeName.
    AddFolder(report, session, new DirectoryInfo(args[1]));
    // Saving here, after every node has been saved, writes the header whose totals are printed on
    // the next line.
    report.Save();
    Console.WriteLine($"{reportPath}: {report.GetHeaderInfo().TotalFiles} files, {report.GetHeaderInfo().TotalDirectories} folders");
}
else if (args.Length >= 3 && args[0] == "export")
{
    var reportPath = Path.GetFullPath(args[1]);
    // ReportHandler reads the version stored in the file and returns the matching report type, so
    // files in the older format export the same way.
    using var report = new ReportHandler().OpenReport(Path.GetDirectoryName(reportPath), Path.GetFileName(reportPath));
    // A fourth argument becomes a name pattern for FilterCriteria; without it the filter is null
    // and every item is written.
    var filter = args.Length > 3 ? new FilterCriteria { NameFilter = args[3] } : null;
    using var text = new OdrTxtStream(report, new TxtTextFormatter(CultureInfo.CurrentCulture, 0), filter);
    using var output = File.Create(args[2]);
    // The text stream produces its bytes as they are read, so CopyTo writes the whole rendering
    // without building it in memory first.
    text.CopyTo(output);
    Console.WriteLine($"{args[2]}: {output.Length} bytes");
}
else
{
    Console.Error.WriteLine("usage: create <folder> <report file> | export <report file> <text file> [name filter]");
    return 2;
}
return 0;

// Recursion gives depth-first order: a subfolder's whole subtree is written right after its own
// node, before the next sibling.
static void AddFolder(IReport report, INode parent, DirectoryInfo folder)
{
    // previous links each new node after the last sibling written at this level; null makes the
    // first entry the parent's first child.
    INode previous = null;
    foreach (var info in folder.EnumerateFileSystemInfos())
    {
        // Each node is created under parent and placed after previous, so siblings keep the order
        // in which EnumerateFileSystemInfos returns them.
        var node = report.CreateNode(parent, previous);
        node.SetProperty(PropertyTag.Name, info.Name);
        node.SetProperty(PropertyTag.ModifiedTime, info.LastWriteTimeUtc);
        if (info is FileInfo file)
        {
            // Only files carry a size, flags 0 and a full read percentage; folders get just the
            // Folder flag.
            node.SetProperty(PropertyTag.Size, (ulong)file.Length);
            node.SetProperty(PropertyTag.Flags, 0u);
            node.SetProperty(PropertyTag.PercentRead, (byte)100);
        }
        else
        {
            node.SetProperty(PropertyTag.Flags, (uint)EItemProperties.Folder);
        }
        node.Save();
        // The node is closed before recursing, but it is still passed as the parent of the
        // subfolder's entries and as the next sibling's previous.
        node.Close();
        if (info is DirectoryInfo subfolder)
        {
            AddFolder(report, node, subfolder);
        }
        previous = node;
    }
}
