/*
 * Overwrites characters of the builder from start with content's characters, appending those that
 * fall past the current end.
 */
using System;
using System.Linq;
using System.Text;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class StringBuilderExtensions
    {
        public static void SetRange(this StringBuilder sb, int start, int length, string content)
        {
            // Only min(content.Length, length) characters are written, so length 10 with "abc"
            // writes 3.
            length = Math.Min(content.Length, length);
            if (length < 0) throw new ArgumentException("length");

            for (int i = 0; i < length; i++)
            {
                if (start + i < sb.Length)
                    sb[start + i] = content[i];
                else
                    sb.Append(content[i]);
            }
        }
    }
}
