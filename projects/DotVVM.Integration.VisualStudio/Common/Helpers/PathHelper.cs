using System;
using System.IO;

namespace DotVVM.Integration.VisualStudio.Common.Helpers
{
    public static class PathHelper
    {
        /// <summary>
        /// The full, normalized form of a path, so that one file is always keyed the same way. A
        /// value that is not a file-system path (empty, or a moniker with invalid characters) is
        /// returned unchanged.
        /// </summary>
        public static string PathToCanonicalRepresentation(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }
            try
            {
                return Path.GetFullPath(path);
            }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException || e is PathTooLongException)
            {
                return path;
            }
        }
    }
}
