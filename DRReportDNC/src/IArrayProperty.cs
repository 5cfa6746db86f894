using System;

namespace DRReportDNC
{
    /// <summary>
    /// A list of UInt32 values stored in one Binary property of a node.
    /// </summary>
    public interface IArrayProperty : IDisposable
    {
        void Load(INode node, PropertyTag propId);

        void Save(INode node, PropertyTag propId, bool compress);

        void Clear();

        ushort Count { get; }

        void Reserve(ushort count);

        void Add(UInt32 value);

        UInt32 this[ushort index] { get; }
    }
}
