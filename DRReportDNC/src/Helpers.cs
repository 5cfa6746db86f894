/*
 * Runs a native call that returns a status code and converts any nonzero code into a
 * DRReportException, adding the optional context when given.
 */
using System;

namespace DRReportDNC
{
    public class Helpers
    {
        public static void ThrowOnFailure(Func<Int32> op, string context = null)
        {
            var hr = op();
            if (hr != 0)
            {
                // The status code is kept in the message, and no inner exception is attached.
                if (context == null)
                  throw new DRReportException(string.Format("DRReport error {0}", hr), null);
                else
                  throw new DRReportException(string.Format("DRReport error {0} for '{1}'", hr, context), null);
            }
        }
    }
}
