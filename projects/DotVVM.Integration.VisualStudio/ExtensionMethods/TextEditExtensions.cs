using System;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class TextEditExtensions
    {
        /// <summary>
        /// Replaces the text in given span but only whan the content is hinting about different word capitalization.
        /// </summary>
        public static void FixCapitalization(this ITextEdit edit, Span span, string text)
        {
            var existing = edit.Snapshot.GetText(span);
            // Anything other than a change of letter case throws, so this cannot be used to alter
            // text.
            if (!existing.Equals(text, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception($"Attemted to replace '{existing}' to '{text}' event though it should have been only capitalization fix.");
            }

            // Text that is already identical is not replaced, so no needless edit is recorded.
            if (!existing.Equals(text, StringComparison.Ordinal))
            {
                edit.Replace(span, text);
            }
        }
    }
}
