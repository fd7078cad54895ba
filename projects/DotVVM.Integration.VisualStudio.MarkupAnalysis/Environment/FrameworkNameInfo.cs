/*
 * Declares one empty public class with no fields, methods or behavior.
 */
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Hosting;
using Microsoft.CodeAnalysis;
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    /// <summary>
    /// Only the implicit public parameterless constructor exists.
    /// </summary>
    public class FrameworkNameInfo
    {
    }

}
