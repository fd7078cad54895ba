/*
 * Per-run outcome record: lists of Visual Studio versions that installed successfully, and of
 * failures paired with their exception.
 */
using System;
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.Common.Data;

namespace DotVVM.Integration.VisualStudio.Installer.Data
{
    public class InstallationResult
    {
        /// <summary>
        /// Get-only and initialised, so callers can add to it right away without a null check.
        /// </summary>
        public List<FailedObject> Failed { get; } = new List<FailedObject>();
        public List<VisualStudioVersionInfo> Succeeded { get; } = new List<VisualStudioVersionInfo>();

        public class FailedObject
        {
            public VisualStudioVersionInfo VisualStudioVersionInfo { get; set; }

            public Exception Exception { get; set; }
        }
    }
}
