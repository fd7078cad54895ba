/*
 * Turns backslashes into forward slashes, so "a\\b" becomes "a/b".
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods
{
    public static class PathExtensions
    {
        public static string CanonizePath(this string path)
        {
            return path.Replace('\\', '/');
        }
    }
}
