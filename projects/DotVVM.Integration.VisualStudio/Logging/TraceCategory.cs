using System;

namespace DotVVM.Integration.VisualStudio.Logging
{
    /// <summary>
    /// Info is zero, so an unset category is Info.
    /// </summary>
    public enum TraceCategory
    {
        Info,       // use for general debugging information
        Exception,  // failed or cancelled operations
        Warning,    // something unexpected
    }
}
