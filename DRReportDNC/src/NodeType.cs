/*
 * Kinds of report entry; the numbers cross the native boundary as Int32.
 */
namespace DRReportDNC
{
    public enum NodeType
    {
        Session = 1,
        Directory = 2,
        File = 3
    }
}
