namespace DRReportDNC
{
    /// <summary>
    /// Creates empty list properties; each owns its native handle.
    /// </summary>
    public static class Allocators
    {
        public static IObjectListProperty AllocObjectList()
        {
            return new ObjectListProperty(ObjectListPInvoke.Alloc());
        }

        public static IArrayProperty AllocArray()
        {
            return new ArrayProperty(ArrayPropPInvoke.Alloc());
        }
    }
}
