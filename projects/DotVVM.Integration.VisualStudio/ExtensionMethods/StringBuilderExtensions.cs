using System;
using System.Text;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{

    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Chanes a range of characters in string builder to a given string. The provided text is capped at the range length.
        /// The range can go beyond the length of the original content.
        /// </summary>
        public static void SetRange(this StringBuilder sb, int start, int length, string content)
        {
            // Text longer than the range is cut off. A negative length is still negative after
            // Math.Min and throws here.
            length = Math.Min(content.Length, length);
            if (length < 0) throw new ArgumentException("length");
            for (int i = 0; i < length; i++)
            {
                // When writing goes past the current end of the builder, characters are appended.
                // This works only when start is at or before sb.Length, otherwise earlier writes
                // would land in the wrong place.
                if (start + i < sb.Length)
                    sb[start + i] = content[i];
                else
                    sb.Append(content[i]);
            }
        }
    }
}
