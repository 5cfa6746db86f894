using System.Runtime.InteropServices;

namespace DRReportDNC
{
    /// <summary>
    /// Progress callbacks handed to the native side as a structure of three function pointers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class ProgressCBDelegates
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void BeginDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UpdateDelegate(byte percent);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void EndDelegate();

        public BeginDelegate Begin;
        public UpdateDelegate Update;
        public EndDelegate End;
    }
}
