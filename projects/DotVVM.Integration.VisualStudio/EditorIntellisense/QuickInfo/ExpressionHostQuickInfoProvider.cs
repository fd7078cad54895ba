/*
 * Supplies Quick Info tooltips for binding expressions in dothtml documents. The exported provider
 * creates one source per text buffer. The source resolves the caret's completion context and
 * design-time tree, then looks up the expression host and the symbol under the cursor. It renders
 * that symbol through Roslyn's Quick Info helpers, using a compilation extended with a generated
 * syntax tree. Nothing is shown when the license check fails, when any lookup step yields nothing,
 * or when an exception is thrown; exceptions are logged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using DotVVM.Integration.VisualStudio.Internals;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.QuickInfo
{
    [Export(typeof(IAsyncQuickInfoSourceProvider))]
    [ContentType("dothtml")]
    [Name("Dothtml binding QuickInfo")]
    public class ExpressionHostQuickInfoProvider : IAsyncQuickInfoSourceProvider
    {
        private readonly DothtmlCompletionContextProvider contextProvider;
        private readonly ILicenseFacade licenseFacade;

        [ImportingConstructor]
        public ExpressionHostQuickInfoProvider(DothtmlCompletionContextProvider contextProvider, ILicenseFacade licenseFacade)
        {
            this.contextProvider = contextProvider;
            this.licenseFacade = licenseFacade;
        }

        /// <summary>
        /// Creates a new source on every call and never returns null.
        /// </summary>
        public IAsyncQuickInfoSource? TryCreateQuickInfoSource(ITextBuffer textBuffer)
        {
            return new ExpressionHostQuickInfoSource(textBuffer, contextProvider, licenseFacade);
        }
    }

    public class ExpressionHostQuickInfoSource : IAsyncQuickInfoSource
    {
        private readonly ISyntaxGenerator syntaxGenerator;
        private readonly DothtmlCompletionContextProvider contextProvider;
        private readonly ITextBuffer textBuffer;
        private readonly ILicenseFacade licenseFacade;

        public ExpressionHostQuickInfoSource(ITextBuffer textBuffer, DothtmlCompletionContextProvider contextProvider, ILicenseFacade licenseFacade)
        {
            this.textBuffer = textBuffer;
            this.contextProvider = contextProvider;
            this.licenseFacade = licenseFacade;
            // Each source builds its own Roslyn syntax generator, which DescriptSymbolAsync uses
            // to produce the extra syntax tree.
            this.syntaxGenerator = new RoslynCodeGenerator();
        }

        /// <summary>
        /// Returns null unless the license is valid, the context is complete, the design-time tree
        /// loads, an expression host exists at the cursor and its Quick Info target has a symbol.
        /// Any exception is logged and also ends in null.
        /// </summary>
        public async Task<QuickInfoItem?> GetQuickInfoItemAsync(IAsyncQuickInfoSession session, CancellationToken cancellationToken)
        {
            if (!licenseFacade.IsLicensed)
            {
                return null;
            }

            try
            {
                // Maps the session's trigger point to the current snapshot of the view's buffer,
                // so the position matches the text that context lookup reads.
                var position = session.GetTriggerPoint(session.TextView.TextBuffer).GetPosition(session.TextView.TextBuffer.CurrentSnapshot);
                var context = await this.contextProvider.GetContextAsync(session.TextView, position);
                if (context == null || !context.IsEverythingOk || !(await context.TryGetTreeAsync())) return null;

                //get expressionhost
                var expressionHost = await context.DesignTimeTree!.GetExpressionHostAsync(context.CursorPosition);
                if (expressionHost == null) return null;

                var expressionHostTarget = expressionHost.GetQuickInfoTarget(context.CursorPosition);
                if (expressionHostTarget?.Symbol != null)
                {
                    var quickInfoItem = await DescriptSymbolAsync(context.RoslynProject!, expressionHostTarget.Symbol);

                    // EdgeExclusive keeps the tooltip span from growing when text is typed at its
                    // edges; the span covers the target's active range.
                    var tracking = session.TextView.TextBuffer.CurrentSnapshot.CreateTrackingSpan(expressionHostTarget.ActiveRange.StartPosition, expressionHostTarget.ActiveRange.Length, SpanTrackingMode.EdgeExclusive);

                    return await IntellisenseQuickInfoBuilderHelper.BuildItemAsync(tracking, quickInfoItem, session.TextView.TextBuffer.CurrentSnapshot,
                        document: null!, threadingContext: null, streamingPresenter: null, cancellationToken: default, operationExecutor: null, asyncListener: null);
                }
            }
            catch (Exception err)
            {
                err.Log();
            }

            return null;
        }

        /// <summary>
        /// Turns the symbols into token information and hands it to the helper together with the
        /// semantic model, to build Roslyn's Quick Info content.
        /// </summary>
        private async Task<Microsoft.CodeAnalysis.QuickInfo.QuickInfoItem?> CreateContentAsync(Workspace workspace, SyntaxToken token,
            SemanticModel semanticModel, IEnumerable<ISymbol> symbols, CancellationToken cancellationToken)
        {
            var quickInfoItem = IntellisenseQuickInfoBuilderHelper.ProvideTokenInformation(symbols);

            return await IntellisenseQuickInfoBuilderHelper.CreateContentAsync(workspace, token, semanticModel, quickInfoItem, null, cancellationToken);
        }

        /// <summary>
        /// The symbol does not come from a syntax tree of this compilation, so a generated tree
        /// with a System using directive is added. That gives a semantic model to pass to the Quick
        /// Info helper, and a synthetic identifier token is built from the symbol's name.
        /// </summary>
        private async Task<Microsoft.CodeAnalysis.QuickInfo.QuickInfoItem?> DescriptSymbolAsync(Project project, ISymbol symbol)
        {
            var workspace = project.Solution.Workspace;
            var compilation = await project.GetCompilationAsync();

            var classFakeSyntaxTree = syntaxGenerator.CreateTree(compilation!, new []{syntaxGenerator.CreateUsingDirective("System")}, "CLACCLSIJDKSJDK");
            compilation = compilation!.AddSyntaxTrees(classFakeSyntaxTree);
            var semanticModel = compilation.GetSemanticModel(classFakeSyntaxTree, false);

            var token = SyntaxFactory.IdentifierName(symbol.Name).Identifier;
            var symbols = new[] { symbol };
            return await CreateContentAsync(workspace!, token, semanticModel!, symbols, default);
        }


        /// <summary>
        /// Resolved once through reflection from an internal Roslyn type; null when the type cannot
        /// be found.
        /// </summary>
        private static readonly Type? quickInfoProviderType =
            ReflectionHelper.GetInternalType("Microsoft.CodeAnalysis.Features", "Microsoft.CodeAnalysis.QuickInfo.QuickInfoProvider");

        private static MethodInfo? createQuickInfoDisplayDeferredContentMethodInfo;


        /// <summary>
        /// Looks up the method lazily through reflection and caches it in the static field. First
        /// throws when the type loads but no overload takes an ISymbol as its first parameter.
        /// </summary>
        private static MethodInfo? GetCreateQuickInfoDisplayDeferredContentMethodInfo()
        {
            if (createQuickInfoDisplayDeferredContentMethodInfo is null)
            {
                createQuickInfoDisplayDeferredContentMethodInfo =
                    ReflectionHelper.GetInternalType("Microsoft.CodeAnalysis.CSharp.EditorFeatures", "Microsoft.CodeAnalysis.Editor.CSharp.QuickInfo.SemanticQuickInfoProvider")
                        ?.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)
                        ?.First(m => m.Name == "CreateQuickInfoDisplayDeferredContent" && m.GetParameters()[0].ParameterType == typeof(ISymbol));
            }
            return createQuickInfoDisplayDeferredContentMethodInfo;
        }

        public void Dispose()
        {
        }
    }
}
