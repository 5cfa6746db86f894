/*
 * Exposes a report as a tree of INode entries: nodes are created under a parent, reached by id,
 * child, step child or next sibling, and MoveNext advances a node the caller already holds.
 */
using System;

namespace DRReportDNC
{
    /// <summary>
    /// A report file and its tree of entries.
    /// </summary>
    public interface IReport : IDisposable
    {
        ulong CurrentSize { get; }

        ulong ReportFileSize { get; }

        void Save();

        void Compress(IProgressCB progressCB = null);

        INode CreateNode(INode parent, INode previousNode);

        INode CreateStepNode(INode parent, NodeType childType);

        INode GetNode(UInt64 nodeHandle);

        INode GetChild(INode parent);

        INode GetNext(INode current);

        INode GetStepChild(INode parent);

        bool MoveNext(INode node);

        ReportHeader GetHeaderInfo();
    }
}
