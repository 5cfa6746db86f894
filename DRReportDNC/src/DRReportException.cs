/*
 * Defines the exception type the wrapper throws for failed native DRReport calls.
 */
namespace DRReportDNC
{
    using System;

    public class DRReportException : System.Exception
    {
        public DRReportException() : base() { }
        public DRReportException(string message, Exception innerException = default(Exception)) : base(message, innerException) { }
    }
}
