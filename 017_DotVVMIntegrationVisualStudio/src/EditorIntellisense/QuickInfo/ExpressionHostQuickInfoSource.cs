/*
 * Builds Quick Info tooltips for symbols inside dothtml binding expressions. GetQuickInfoItemAsync
 * resolves the completion context at the trigger point and loads the design-time tree. It then
 * finds the expression host and the symbol under the cursor and passes the symbol to
 * DescriptSymbolAsync, which produces Roslyn quick-info content. The result is wrapped with a
 * tracking span over the symbol's active range in the current snapshot. Null is returned when the
 * extension is unlicensed, when any lookup step finds nothing, or after an exception has been
 * logged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis.QuickInfo;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Internals;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Internals;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.Dothtml;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DothtmlSyntaxHighlighting;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.RoslynIntegration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.QuickInfo;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Tokens;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using DotVVM.Integration.VisualStudio.Modules;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using ISymbol = Microsoft.CodeAnalysis.ISymbol;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.QuickInfo
{
    public class ExpressionHostQuickInfoSource : IAsyncQuickInfoSource
    {
        private static readonly System.Type quickInfoProviderType = ReflectionHelper.GetInternalType("Microsoft.CodeAnalysis.Features", "Microsoft.CodeAnalysis.QuickInfo.QuickInfoProvider");
        /// <summary>
        /// Created per source instance. It is used by DescriptSymbolAsync to build the proxy syntax
        /// tree.
        /// </summary>
        private readonly ISyntaxGenerator syntaxGenerator;
        private readonly DothtmlCompletionContextProvider contextProvider;
        private readonly ITextBuffer textBuffer;
        private readonly ILicenseFacade licenseFacade;
        private static MethodInfo createQuickInfoDisplayDeferredContentMethodInfo;

        public ExpressionHostQuickInfoSource(ITextBuffer textBuffer, DothtmlCompletionContextProvider contextProvider, ILicenseFacade licenseFacade)
        {
            this.textBuffer = textBuffer;
            this.contextProvider = contextProvider;
            this.licenseFacade = licenseFacade;
            syntaxGenerator = new RoslynCodeGenerator();
        }
        public async Task<Microsoft.VisualStudio.Language.Intellisense.QuickInfoItem> GetQuickInfoItemAsync(IAsyncQuickInfoSession session, CancellationToken cancellationToken)
        {
            // The license check comes first, so an unlicensed install does no parsing at all.
            if (!licenseFacade.IsLicensed)
            {
                return null;
            }

            try
            {
                // The trigger point is mapped into the view's buffer and then resolved against the
                // current snapshot, so the position reflects any edits made since the session was
                // triggered.
                var triggerPoint = session.GetTriggerPoint(session.TextView.TextBuffer);
                var position = triggerPoint.GetPosition(session.TextView.TextBuffer.CurrentSnapshot);

                var context = await contextProvider.GetContextAsync(session.TextView, position);

                // A context that exists but is not fully valid is treated the same as having no
                // context.
                if (context == null || !context.IsEverythingOk)
                    return null;

                // The design-time tree must be loaded successfully before context.DesignTimeTree
                // is read below.
                if (!await context.TryGetTreeAsync())
                    return null;


                // A null result means the cursor is not inside an expression host, so there is
                // nothing to describe.
                var expressionHost = await context.DesignTimeTree.GetExpressionHostAsync(context.CursorPosition);
                if (expressionHost == null)
                    return null;
                var quickInfoTarget = expressionHost.GetQuickInfoTarget(context.CursorPosition);
                // Targets without a resolved symbol fall through to the final return null.
                if (quickInfoTarget?.Symbol != null)
                {
                    var descriptionContent = await DescriptSymbolAsync(context.RoslynProject, quickInfoTarget.Symbol);

                    // EdgeExclusive keeps the span from growing when text is typed at its edges.
                    // For example, a range starting at 10 with length 4 tracks characters 10 to 13
                    // only.
                    return await IntellisenseQuickInfoBuilderHelper.BuildItemAsync(
                        session.TextView.TextBuffer.CurrentSnapshot.CreateTrackingSpan(quickInfoTarget.ActiveRange.StartPosition, quickInfoTarget.ActiveRange.Length, SpanTrackingMode.EdgeExclusive),
                        descriptionContent,
                        session.TextView.TextBuffer.CurrentSnapshot);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is logged and swallowed. Control then reaches the final return, so
                // the editor simply gets no tooltip.
                ex.Log();
            }
            return null;
        }

        /// <summary>
        /// Wraps the symbols as token information and passes them, with the token and semantic
        /// model, to the shared helper that builds the Roslyn QuickInfoItem.
        /// </summary>
        private async Task<Microsoft.CodeAnalysis.QuickInfo.QuickInfoItem> CreateContentAsync(Workspace workspace, SyntaxToken token, SemanticModel semanticModel,
            IEnumerable<ISymbol> symbols, CancellationToken cancellationToken)
        {
            var tokenInformation = IntellisenseQuickInfoBuilderHelper.ProvideTokenInformation(symbols);
            return await IntellisenseQuickInfoBuilderHelper.CreateContentAsync(workspace, token,
                semanticModel, tokenInformation, null, cancellationToken);
        }

        /// <summary>
        /// Roslyn's quick-info builder needs a token and a semantic model, but the symbol comes
        /// from dothtml markup, not from C# source. A proxy tree with a "using System" directive is
        /// therefore added to the project's compilation to supply a semantic model. The token is a
        /// synthetic identifier built from the symbol's name.
        /// </summary>
        private async Task<Microsoft.CodeAnalysis.QuickInfo.QuickInfoItem> DescriptSymbolAsync(Microsoft.CodeAnalysis.Project project, ISymbol symbol)
        {
            var workspace = project.Solution.Workspace;

            var compilation = await project.GetCompilationAsync();
            var usings = new[] {
                syntaxGenerator.CreateUsingDirective("System")
            };

            var proxyTree = syntaxGenerator.CreateTree(compilation, usings, "CLACCLSIJDKSJDK");

            // AddSyntaxTrees returns a new Compilation, so the project's own compilation is not
            // changed by the proxy tree.
            compilation = compilation.AddSyntaxTrees(proxyTree);

            // The semantic model comes from the proxy tree, since it is the only tree that belongs
            // to this extended compilation.
            var semanticModel = compilation.GetSemanticModel(proxyTree);

            var content = await CreateContentAsync(workspace, SyntaxFactory.IdentifierName(symbol.Name).Identifier, semanticModel, new [] { symbol }, CancellationToken.None);
            return content;
        }

        private static MethodInfo GetCreateQuickInfoDisplayDeferredContentMethodInfo()
        {
            if (createQuickInfoDisplayDeferredContentMethodInfo == null)
            {
                createQuickInfoDisplayDeferredContentMethodInfo = ReflectionHelper.GetInternalType("Microsoft.CodeAnalysis.CSharp.EditorFeatures", "Microsoft.CodeAnalysis.Editor.CSharp.QuickInfo.SemanticQuickInfoProvider")
                    ?.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.First(m => m.Name == "CreateQuickInfoDisplayDeferredContent" && m.GetParameters()[0].ParameterType == typeof(ISymbol));
            }
            return createQuickInfoDisplayDeferredContentMethodInfo;
        }

        /// <summary>
        /// No resources are owned by this source, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
