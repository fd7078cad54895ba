/*
 * Pairs a System.Version with the date it was released.
 */
using System;

namespace DotvvmWeb.WebApi.Models
{
    public class VersionReleasementInfo
    {
        public Version Version { get; set; }
        public DateTime ReleaseDate { get; set; }
    }
}
