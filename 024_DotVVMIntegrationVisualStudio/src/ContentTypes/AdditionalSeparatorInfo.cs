/*
 * Holds a settable left and right separator pair for the HTML parser's sensitive-fragment
 * separator interface.
 */
using Microsoft.Html.Core.Parser.Def;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    internal class AdditionalSeparatorInfo : ISensitiveFragmentSeparatorsInfo
    {
        public string LeftSeparator { get; set; }

        public string RightSeparator { get; set; }
    }
}
