/*
 * Classifies where a caret sits inside a DotHTML directive and passes that case to one of six
 * abstract handlers, so each subclass can turn the same classification into its own result type.
 * Categorize tests the directive start token, the name token, the name node, the value token and
 * the value node, in that order, and returns the default of TResult when none of them matches. For
 * a caret on the value token, the value text is tokenized and parsed again with a parser chosen by
 * directive name. The node hierarchy at the caret then decides between the plain value handler and
 * the identifier handler.
 */
using System;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using Microsoft.VisualStudio.Text;
using System.Linq;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completion
{
    public abstract class DirectivaCompletionCategorizer<TResult>
    {
        /// <summary>
        /// The name token is tested before the wider name node, so the name-node branch only sees
        /// positions in the node that lie outside the name token itself.
        /// </summary>
        public TResult Categorize(ITextSnapshot snapshot, DothtmlToken token, DothtmlDirectiveNode directive, int position)
        {
            if (token.Type == DothtmlTokenType.DirectiveStart)
            {
                return OnDirectiveStart(snapshot, directive, position);
            }

            if (directive.NameNode.NameToken.ContainsPosition(position))
            {
                return OnDirectiveName(snapshot, directive, position);
            }

            // ExclusiveEnd leaves the position at the node's end to the value checks below.
            if (directive.NameNode.ContainsPosition(position, TextRangeInclusion.ExclusiveEnd))
            {
                return OnDirectiveNameWhitespaces(snapshot, directive, position);
            }
            // The caret right after the last value character, where one types, is still on the value.
            else if (directive.ValueNode.ValueToken.ContainsPosition(position, TextRangeInclusion.StartAndEnd))
            {
                var parsed = GetDirectiveHierarchy(directive, position);

                // Null means the directive is in the table but has no parser function, so its
                // value is handled as plain text.
                if (parsed == null)
                {
                    return OnDirectiveValue(snapshot, directive, position);
                }

                // An unknown directive name yields an empty array, so LastOrDefault gives null and
                // the code falls through to the default result below.
                if (parsed?.LastOrDefault() is IdentifierNameBindingParserNode bindingValue)
                {
                    return OnIdentifier(snapshot, directive, bindingValue, position);
                }

                // Also reached when the last node of the hierarchy is something other than an
                // identifier.
                return default(TResult);
            }
            else if (directive.ValueNode.ContainsPosition(position))
            {
                return OnDirectiveValueWhitespaces(snapshot, directive, position);
            }

            // A position outside every tested range gives the default value: an empty span or the
            // first enum member, depending on TResult.
            return default(TResult);
        }

        public abstract TResult OnDirectiveStart(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position);
        public abstract TResult OnDirectiveName(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position);
        public abstract TResult OnDirectiveNameWhitespaces(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position);
        public abstract TResult OnDirectiveValue(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position);
        public abstract TResult OnDirectiveValueWhitespaces(ITextSnapshot snapshot, DothtmlDirectiveNode directive, int position);
        public abstract TResult OnIdentifier(ITextSnapshot snapshot, DothtmlDirectiveNode directive, IdentifierNameBindingParserNode cbn, int position);


        /// <summary>
        /// Keys are matched case-insensitively, so "ViewModel" and "viewmodel" find the same entry.
        /// A null entry marks a known directive whose value is not parsed as a binding. "service"
        /// reuses the import parser.
        /// </summary>
        private static readonly Dictionary<string, Func<BindingParser, BindingParserNode>> directiveValueParsingFunctions = new Dictionary<string, Func<BindingParser, BindingParserNode>>(System.StringComparer.OrdinalIgnoreCase) {
                ["viewModel"] = null,
                ["masterPage"] = null,
                ["baseType"] = null,
                ["resourceType"] = null,
                ["resourceNamespace"] = null,
                ["import"] = (parser) => parser.ReadImportDirectiveValue(),
                ["wrapperTag"] = null,
                ["noWrapperTag"] = null,
                ["service"] = (parser) => parser.ReadImportDirectiveValue(),
                ["js"] = null,
                ["property"] = (parser) => parser.ReadPropertyDirectiveValue(),
            };

        /// <summary>
        /// Returns an empty array for an unknown directive, null for a known one without a parser,
        /// or the parsed hierarchy. The caret is made relative to the value token because the
        /// parser only sees the value text: a token starting at 20 with the caret at 25 gives
        /// offset 5.
        /// </summary>
        private BindingParserNode[] GetDirectiveHierarchy(DothtmlDirectiveNode directive, int position)
        {
            if (!directiveValueParsingFunctions.ContainsKey(directive.Name))
            {
                return System.Array.Empty<BindingParserNode>();
            }

            var parsingFunction = directiveValueParsingFunctions[directive.Name];
            if (parsingFunction is null)
            {
                return null;
            }

            return ParseDirective(directive, parsingFunction).GetBindingValueHierarchy(position - directive.ValueNode.ValueToken.StartPosition);
        }

        /// <summary>
        /// A new tokenizer and parser are built on each call, so no parsing state is kept between
        /// requests.
        /// </summary>
        private BindingParserNode ParseDirective(DothtmlDirectiveNode directiveNode, Func<BindingParser, BindingParserNode> parserFunc)
        {
            var tokenizer = new DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenizer();

            tokenizer.Tokenize(directiveNode.ValueNode.Text);

            var parser = new DotVVM.Framework.Compilation.Parser.Binding.Parser.BindingParser()
            {
                Tokens = tokenizer.Tokens
            };

            return parserFunc(parser);
        }
    }
}
