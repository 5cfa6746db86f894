using System;

namespace DRReportDNC
{
    /// <summary>
    /// A list of property objects stored in one Binary property of a node.
    /// </summary>
    public interface IObjectListProperty : IDisposable
    {
        void Load(INode node, PropertyTag propId);

        void Save(INode node, PropertyTag propId, bool compress);

        void Clear();

        ushort Count { get; }

        IPropertyObject this[UInt16 index] { get; }

        IPropertyObject Add();
    }
}
