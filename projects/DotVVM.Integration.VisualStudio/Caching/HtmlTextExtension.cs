/*
 * Extension helpers over web-tools text types: a cast that yields null instead of throwing for
 * objects that are not a SnapshotTextProvider, and a plain ranged text read.
 */
using Microsoft.WebTools.Languages.Shared.Editor.Text;
using Microsoft.WebTools.Languages.Shared.Text;

namespace DotVVM.Integration.VisualStudio.Caching
{
    public static class HtmlTextExtension
    {
        public static SnapshotTextProvider AsTextProviderSafe(this object provider)
        {
            return provider as SnapshotTextProvider;
        }

        public static string GetTextSafe(this ITextProvider provider, int from, int len)
        {
            return provider.GetText(from, len);
        }
    }
}
