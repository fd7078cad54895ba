/*
 * Pairs a text range with a classification type name by extending TagInfo with a Type string. It
 * supplies a short text form and adds Type to the record's generated member printing.
 */
using System.Text;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using System.Linq;
using System;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Classification
{
    public record ClassificationInfo : TagInfo
    {
        public string Type { get; }

        public ClassificationInfo(TextRange range, string type) : base(range)
        {
            Type = type;
        }

        public override string ToString()
        {
            // Joins the range's display string and Type with a single space.
            return Range.ToDisplayString() + " " + Type;
        }

        /// <summary>
        /// Appends Type after any base members. The comma is written only when the base printer
        /// reports that it wrote something, and returning true marks that members were printed.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
                builder.Append(", ");
            builder.Append("Type = ");
            builder.Append(Type);
            return true;
        }
    }
}
