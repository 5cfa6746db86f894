/*
 * Summary of one report file for serialization. Each DataMember fixes its serialized name, so
 * renaming a C# property does not change the contract. Only members marked DataMember are
 * serialized under DataContract, so a new property needs the attribute to appear.
 */
using System;
using System.Runtime.Serialization;

namespace Norrelix.Models
{
    [DataContract]
    public class ReportInfo
    {
        [DataMember(Name = "FileName")]
        public string FileName { get; set; }

        [DataMember(Name = "JobName")]
        public string JobName { get; set; }

        [DataMember(Name = "Customer")]
        public string Customer { get; set; }

        [DataMember(Name = "DriveName")]
        public string DriveName { get; set; }

        [DataMember(Name = "VolumeName")]
        public string VolumeName { get; set; }

        /// <summary>
        /// Stored as a plain DateTime with no offset; any time-zone adjustment happens where the
        /// info is created.
        /// </summary>
        [DataMember(Name = "Created")]
        public DateTime Created { get; set; }

        [DataMember(Name = "FileSize")]
        public ulong FileSize { get; set; }

        [DataMember(Name = "TotalFiles")]
        public ulong TotalFiles { get; set; }

        [DataMember(Name = "TotalGoodFiles")]
        public ulong TotalGoodFiles { get; set; }

        [DataMember(Name = "TotalErrorFiles")]
        public ulong TotalErrorFiles { get; set; }

        [DataMember(Name = "NotSupported")]
        public bool NotSupported { get; set; }
    }
}
