/*
 * Rewrites every backslash in a path string as a forward slash.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods
{
    public static class PathExtensions
    {
        public static string CanonizePath(this string path) =>
            path.Replace('\\', '/');
    }
}
