/*
 * Holds one activity log entry: an integer id, description, source and type texts, and a
 * timestamp.
 */
using System;

namespace DotvvmWeb.WebApi.Models
{
    public class ActivityLogModel
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string Source { get; set; }
        public string Type { get; set; }
        public DateTime Time { get; set; }
    }
}
