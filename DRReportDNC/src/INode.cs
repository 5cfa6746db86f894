using System;

namespace DRReportDNC
{
    /// <summary>
    /// One entry of a report: a session, directory or file, with its properties.
    /// </summary>
    public interface INode : IPropertyObject, IDisposable
    {
        IntPtr RawHandle { get; }

        NodeType Type { get; }

        void Close();

        void Save();

        /// <summary>
        /// The entry's persistent id, which IReport.GetNode finds again.
        /// </summary>
        UInt64 GetHandle();
    }
}
