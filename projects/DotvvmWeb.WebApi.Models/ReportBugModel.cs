/*
 * Gathers a bug report: description, machine id, IP, user and contact details, raw activity and
 * MEF log bytes, and any number of named attached files.
 */
using System.Collections.Generic;

namespace DotvvmWeb.WebApi.Models
{
    public class ReportBugModel
    {
        public class AdditionalFile
        {
            public string Name { get; set; }
            public byte[] Data { get; set; }
        }
        public string Description { get; set; }
        public string MachineId { get; set; }
        public byte[] ActivityLog { get; set; }
        public byte[] MEFLog { get; set; }
        public string Ip { get; set; }
        public string UserName { get; set; }
        public string ContactEmail { get; set; }
        public IList<AdditionalFile> Files { get; set; }
        /// <summary>
        /// Starts Files as an empty list so callers can add attachments without checking for null.
        /// </summary>
        public ReportBugModel()
        {
            Files = new List<AdditionalFile>();
        }
    }
}
