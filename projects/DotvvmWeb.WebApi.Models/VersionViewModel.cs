/*
 * Holds the four numeric parts of a version as settable integers, built empty, from a
 * System.Version, or from explicit parts.
 */
using System;

namespace DotvvmWeb.WebApi.Models
{
    public class VersionViewModel
    {
        public VersionViewModel() { }

        /// <summary>
        /// Copies Build and Revision as they stand, so a Version made from two parts gives -1 for
        /// both; a null version throws NullReferenceException.
        /// </summary>
        public VersionViewModel(Version version)
        {
            this.Major = version.Major;
            this.Minor = version.Minor;
            this.Build = version.Build;
            this.Revision = version.Revision;
        }

        public VersionViewModel(int major, int minor, int build, int revision)
        {
            this.Major = major;
            this.Minor = minor;
            this.Build = build;
            this.Revision = revision;
        }

        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Revision { get; set; }
    }
}
