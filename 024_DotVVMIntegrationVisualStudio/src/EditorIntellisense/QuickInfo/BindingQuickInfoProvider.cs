/*
 * Shows C# Quick Info for symbols inside dothtml bindings. The MEF-exported provider creates one
 * source per buffer. On hover, the source asks the completion context provider for the design-time
 * tree, finds the expression under the cursor and, for a resolved symbol, builds tooltip content
 * through Roslyn's C# semantic Quick Info provider. The Roslyn services and methods used for that
 * are internal, so they are located by type and member name through reflection and called with a
 * small generated syntax tree added to the project's compilation. Nothing is shown unless the
 * license facade reports a license.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.Dothtml.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Services;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Threading;
using Microsoft.Web.Editor.Host;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.QuickInfo
{
    [Export(typeof(IQuickInfoSourceProvider))]
    [ContentType("dothtml")]
    [Name("Dothtml binding QuickInfo")]
    [Order]
    internal class BindingQuickInfoProvider : IQuickInfoSourceProvider
    {
        [Import]
        private DothtmlCompletionContextProvider contextProvider;

        [Import]
        private ILicenseFacade licenseFacade;

        /// <summary>
        /// Each buffer gets a new source that shares the imported context provider and license
        /// facade.
        /// </summary>
        public IQuickInfoSource TryCreateQuickInfoSource(ITextBuffer textBuffer)
        {
            return new BindingQuickInfoSource(textBuffer, contextProvider, licenseFacade);
        }
    }
    public class BindingQuickInfoSource : IQuickInfoSource
    {
        private readonly DothtmlCompletionContextProvider contextProvider;
        private readonly ITextBuffer textBuffer;
        private readonly ILicenseFacade licenseFacade;

        public BindingQuickInfoSource(ITextBuffer textBuffer, DothtmlCompletionContextProvider contextProvider, ILicenseFacade licenseFacade)
        {
            this.textBuffer = textBuffer;
            this.contextProvider = contextProvider;
            this.licenseFacade = licenseFacade;
        }

        /// <summary>
        /// On first use, this takes the first IQuickInfoProvider export whose runtime type name is
        /// SemanticQuickInfoProvider; being static, that instance is shared by all sources. The
        /// lambda reads iQuickInfoProviderType, declared below, which works because static fields
        /// are initialized in textual order before any Value call.
        /// </summary>
        private static Lazy<object> semanticQuickInfoProviderService = new Lazy<object>(() => WebEditor.ExportProvider.GetExports(iQuickInfoProviderType, null, null).First(t => t.Value.GetType().Name == "SemanticQuickInfoProvider").Value);

        /// <summary>
        /// Looked up by assembly-qualified name; Type.GetType returns null when the type cannot be
        /// found.
        /// </summary>
        private static Type iQuickInfoProviderType = Type.GetType("Microsoft.CodeAnalysis.Editor.IQuickInfoProvider, Microsoft.CodeAnalysis.EditorFeatures");
        private static Type iSymbolDisplayServiceType = Type.GetType("Microsoft.CodeAnalysis.LanguageServices.ISymbolDisplayService, Microsoft.CodeAnalysis.Features");
        private static Type iSymbolExtensions2Type = Type.GetType("Microsoft.CodeAnalysis.Shared.Extensions.ISymbolExtensions2, Microsoft.CodeAnalysis.Features");
        /// <summary>
        /// Tries two namespaces for the documentation comment formatting service and keeps the
        /// first type that resolves.
        /// </summary>
        private static Type iDocCommentFormattingServiceType = Type.GetType("Microsoft.CodeAnalysis.DocumentationCommentFormatting.IDocumentationCommentFormattingService, Microsoft.CodeAnalysis.Features") ?? Type.GetType("Microsoft.CodeAnalysis.DocumentationComments.IDocumentationCommentFormattingService, Microsoft.CodeAnalysis.Features");
        private static Type semanticQuickInfoProviderType = ReflectionHelper.GetInternalType(
                 "Microsoft.CodeAnalysis.CSharp.EditorFeatures",
                 "Microsoft.CodeAnalysis.Editor.CSharp.QuickInfo.SemanticQuickInfoProvider");
        /// <summary>
        /// Several overloads share this name; the one whose first parameter is ISymbol is picked,
        /// and its parameter list must match the nine-element argument array passed in
        /// DescriptSymbol.
        /// </summary>
        private static MethodInfo createQuickInfoDisplayDeferredContentMethod = semanticQuickInfoProviderType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                        .First(m => m.Name == "CreateQuickInfoDisplayDeferredContent" && m.GetParameters()[0].ParameterType == typeof(ISymbol));
        /// <summary>
        /// Open generic GetService, closed over a run-time service type in GetCSharpService because
        /// those interfaces cannot be named at compile time.
        /// </summary>
        private static readonly MethodInfo getServiceMethod = typeof(Microsoft.CodeAnalysis.Host.HostLanguageServices).GetMethod("GetService");

        /// <summary>
        /// Adds no content and leaves applicableToSpan null in four cases: no license, no usable
        /// context or tree, no symbol under the cursor, or an exception. Exceptions are logged
        /// rather than rethrown.
        /// </summary>
        public void AugmentQuickInfoSession(IQuickInfoSession session, IList<object> quickInfoContent, out ITrackingSpan applicableToSpan)
        {
            applicableToSpan = null;
            if (!licenseFacade.IsLicensed) return;
            try
            {
                // The trigger point is mapped to the current snapshot of the view's buffer to get
                // the absolute cursor position for the context lookup.
                var context = contextProvider.GetContext(session.TextView, session.GetTriggerPoint(session.TextView.TextBuffer).GetPosition(session.TextView.TextBuffer.CurrentSnapshot));
                if (context == null || !context.IsEverythingOk || !context.TryGetTree())
                    return;

                var host = context.DesignTimeTree.GetExpressionHost(context.CursorPosition);

                var target = host?.GetQuickInfoTarget(context.CursorPosition);

                if (target?.Symbol != null)
                {
                    // Blocks on the async description here because this method is synchronous; the
                    // joinable task factory lets its continuations run on the blocked UI thread.
                    var descriptionContentResult  = Microsoft.VisualStudio.Shell.ThreadHelper.JoinableTaskFactory.Run(() => DescriptSymbol(context.RoslynProject, target.Symbol));
                    quickInfoContent.Add(descriptionContentResult);
                    // The tracking span covers the target's active range and is edge-exclusive, so
                    // text typed at either end of it is not included as the snapshot changes.
                    applicableToSpan = session.TextView.TextBuffer.CurrentSnapshot.CreateTrackingSpan(
                        target.ActiveRange.StartPosition,
                        target.ActiveRange.Length,
                        SpanTrackingMode.EdgeExclusive);

                }

            }
            catch (Exception ex)
            {
                ex.Log();
            }


        }

        /// <summary>
        /// Asks Roslyn's symbol display service for description groups and turns them into a
        /// dictionary keyed by SymbolDescriptionGroups. It splits that into the sections the
        /// semantic Quick Info provider takes and returns the result of calling Create on the
        /// deferred content the provider builds.
        /// </summary>
        private async Task<object> DescriptSymbol(Project project, ISymbol symbol)
        {
            var workspace = project.Solution.Workspace;


            var compilation = await project.GetCompilationAsync();
            // A small compilation unit with a using for System and one empty class provides a
            // syntax tree inside the project's compilation, giving the Roslyn display APIs a
            // semantic model and a position to work from.
            var code = SyntaxFactory.CompilationUnit()
                .WithUsings(SyntaxFactory.SingletonList(SyntaxFactory.UsingDirective(SyntaxFactory.IdentifierName("System"))))
                .WithMembers(SyntaxFactory.SingletonList<MemberDeclarationSyntax>(SyntaxFactory.ClassDeclaration("CLACCLSIJDKSJDK")))
                .NormalizeWhitespace();
            var tree = code.SyntaxTree;

            // AddSyntaxTrees returns a new compilation, leaving the project's own compilation
            // unchanged.
            compilation = compilation.AddSyntaxTrees(tree);

            var model = compilation.GetSemanticModel(tree);

            // Called reflectively with the workspace, the model, a position near the end of the
            // generated tree, the single symbol and no cancellation.
            var s = ReflectionHelper.InvokeMethod(GetCSharpService(workspace, iSymbolDisplayServiceType), "ToDescriptionGroupsAsync", new object[] {
                workspace, model, tree.Length - 5, ImmutableArray.Create(symbol), default(CancellationToken)
                });



            // Reading Result on the returned task blocks until the description groups are ready.
            var result = s.GetType().GetProperty("Result").GetValue(s);

            IDictionary<SymbolDescriptionGroups, ImmutableArray<SymbolDisplayPart>> symbolParts;
            // The dictionary's generic types are not visible here, so each entry is read through
            // its Key and Value properties. Keys are cast through int into
            // SymbolDescriptionGroups, which relies on the two enums sharing numeric values. Any
            // value that is not an ImmutableArray of SymbolDisplayPart throws.
            symbolParts = (result as IDictionary).Cast<object>()
                .Select((v) =>
                {
                    var type = v.GetType();
                    return new { value = type.GetProperty("Value").GetValue(v), key = type.GetProperty("Key").GetValue(v) };
                })
                .ToDictionary((v) =>
                {
                    return (SymbolDescriptionGroups)(int)v.key;
                }, v =>
                {
                    if (v.value is ImmutableArray<SymbolDisplayPart> parts) return parts;
                    throw new InvalidOperationException("Unexpected Quick Info description type.");
                });






            var symbolMainDescription = new List<SymbolDisplayPart>();
            if (symbolParts.ContainsKey(SymbolDescriptionGroups.MainDescription))
                symbolMainDescription.AddRange(symbolParts[SymbolDescriptionGroups.MainDescription]);

            // The type parameter map and anonymous type sections get a leading line break only
            // when they are non-empty; the awaitable usage and exception sections below are copied
            // without one.
            var symboldTypeDescription = new List<SymbolDisplayPart>();
            if (symbolParts.ContainsKey(SymbolDescriptionGroups.TypeParameterMap))
            {
                var typeDefinition = symbolParts[SymbolDescriptionGroups.TypeParameterMap];
                if (!typeDefinition.IsDefaultOrEmpty)
                {
                    AddLineBreak(symboldTypeDescription);
                    symboldTypeDescription.AddRange(typeDefinition);
                }
            }


            var symbolAnonymousTypes = new List<SymbolDisplayPart>();
            if (symbolParts.ContainsKey(SymbolDescriptionGroups.AnonymousTypes))
            {
                var anonymousTypes = symbolParts[SymbolDescriptionGroups.AnonymousTypes];
                if (!anonymousTypes.IsDefaultOrEmpty)
                {
                    AddLineBreak(symbolAnonymousTypes);
                    symbolAnonymousTypes.AddRange(anonymousTypes);
                }
            }

            var symbolAwaitableUsageText = new List<SymbolDisplayPart>();
            if (symbolParts.ContainsKey(SymbolDescriptionGroups.AwaitableUsageText))
            {
                var awaitableUsageParts = symbolParts[SymbolDescriptionGroups.AwaitableUsageText];
                if (!awaitableUsageParts.IsDefaultOrEmpty)
                {
                    symbolAwaitableUsageText.AddRange(awaitableUsageParts);
                }
            }

            var symbolExceptions = new List<SymbolDisplayPart>();
            if (symbolParts.ContainsKey(SymbolDescriptionGroups.Exceptions))
            {
                var exceptions = symbolParts[SymbolDescriptionGroups.Exceptions];
                if (!exceptions.IsDefaultOrEmpty)
                {
                    symbolExceptions.AddRange(exceptions);
                }
            }

            // Documentation from the description groups is used when present; otherwise it is
            // formatted from the symbol's doc comments, and that path can give null.
            List<SymbolDisplayPart> documentation = null;
            if (symbolParts.ContainsKey(SymbolDescriptionGroups.Documentation))
                documentation = symbolParts[SymbolDescriptionGroups.Documentation].ToList();
            else documentation = GetDocumentationParts(symbol, model, tree.Length - 5, workspace);
            object deferredDocumentation = null;
            // Non-null parts become classifiable deferred content; with none, the documentation
            // comment content factory is called with a null argument instead.
            if (documentation != null)
                deferredDocumentation = ReflectionHelper.InvokeMethod(semanticQuickInfoProviderService.Value, "CreateClassifiableDeferredContent", documentation);
            else deferredDocumentation = ReflectionHelper.InvokeMethod(semanticQuickInfoProviderService.Value, "CreateDocumentationCommentDeferredContent", null);


            // Arguments follow the chosen overload's order: the symbol, two flags, then main
            // description, documentation, type parameter map, anonymous types, awaitable usage and
            // exceptions.
            var result2 = createQuickInfoDisplayDeferredContentMethod
                        .Invoke(semanticQuickInfoProviderService.Value, new object[]
                        {
                            symbol,
                            false,
                            true,
                            symbolMainDescription,
                            deferredDocumentation,
                            symboldTypeDescription,
                            symbolAnonymousTypes,
                            symbolAwaitableUsageText,
                            symbolExceptions
                        });
            return ReflectionHelper.InvokeMethod(result2, "Create");
        }

        /// <summary>
        /// Fetches the C# documentation comment formatting service and calls the static
        /// GetDocumentationParts reflectively; a result that is not a SymbolDisplayPart sequence
        /// yields null.
        /// </summary>
        private List<SymbolDisplayPart> GetDocumentationParts(ISymbol symbol, SemanticModel smodel, int position, Workspace workspace)
        {
            var formattingService = GetCSharpService(workspace, iDocCommentFormattingServiceType);
            var result = iSymbolExtensions2Type.GetMethod("GetDocumentationParts").Invoke(null, new object[] { symbol, smodel, position, formattingService, default(CancellationToken) });
            return (result as IEnumerable<SymbolDisplayPart>)?.ToList();
        }

        /// <summary>
        /// Resolves a C# language service whose interface is known only at run time by closing the
        /// generic GetService over it and invoking it on the C# language services.
        /// </summary>
        private object GetCSharpService(Microsoft.CodeAnalysis.Workspace workspace, Type serviceType)
        {
            var langServices = workspace.Services.GetLanguageServices("C#");
            return getServiceMethod.MakeGenericMethod(new[] { serviceType })
                             .Invoke(workspace.Services.GetLanguageServices("C#"), new object[] { });
        }

        /// <summary>
        /// Adds a line break part that refers to no symbol; the default text is a CRLF pair.
        /// </summary>
        private void AddLineBreak(IList<SymbolDisplayPart> parts, string text = "\r\n")
        {
            parts.Add(new SymbolDisplayPart(SymbolDisplayPartKind.LineBreak, null, text));
        }

        public void Dispose()
        {
        }
    }
}
