/*
 * Byte and file totals for repaired, I/O-error and good items; the values are supplied by the
 * caller.
 */
namespace Norrelix.Models
{
    public class ReportDataSummary
    {
        public ulong RepairedBytes { get; set; }

        public ulong RepairedFiles { get; set; }

        public ulong IOErrBytes { get; set; }

        public ulong IOErrFiles { get; set; }

        public ulong GoodBytes { get; set; }

        public ulong GoodFiles { get; set; }
    }
}
