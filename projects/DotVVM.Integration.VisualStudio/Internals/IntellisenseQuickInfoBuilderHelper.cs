/*
 * Object-typed entry points for building Roslyn quick info. Callers hold Roslyn's threading,
 * presenter, listener, token-information and platform values only as object. These helpers cast
 * them back to the Roslyn types before forwarding. ProvideTokenInformation produces the object
 * that CreateContentAsync later expects. A static method on a CommonSemanticQuickInfoProvider
 * subclass then reaches the base class's CreateContentAsync.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Classification;
using Microsoft.CodeAnalysis.Editor.Host;
using Microsoft.CodeAnalysis.Editor.Implementation.IntelliSense.QuickInfo;
using Microsoft.CodeAnalysis.Editor.Shared.Utilities;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.QuickInfo;
using Microsoft.CodeAnalysis.Shared.TestHooks;
using Microsoft.CodeAnalysis.Shared.Utilities;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.Internals
{
    public static class IntellisenseQuickInfoBuilderHelper
    {
        /// <summary>
        /// Forwards to IntellisenseQuickInfoBuilder with default classification and line-formatting
        /// options. The object arguments are converted with 'as', so a value of the wrong type
        /// arrives as null instead of throwing.
        /// </summary>
        public static async Task<Microsoft.VisualStudio.Language.Intellisense.QuickInfoItem> BuildItemAsync(
            ITrackingSpan trackingSpan,
            QuickInfoItem quickInfoItem,
            ITextSnapshot snapshot,
            Document document,
            object threadingContext,
            object streamingPresenter,
            CancellationToken cancellationToken,
            Microsoft.VisualStudio.Utilities.IUIThreadOperationExecutor operationExecutor,
            object asyncListener)
        {
            return await IntellisenseQuickInfoBuilder.BuildItemAsync(
                trackingSpan,
                quickInfoItem,
                document,
                ClassificationOptions.Default,
                LineFormattingOptions.Default,
                threadingContext as IThreadingContext,
                operationExecutor,
                asyncListener as IAsynchronousOperationListener,
                streamingPresenter as Lazy<IStreamingFindUsagesPresenter>,
                cancellationToken
            );
        }

        /// <summary>
        /// Packs the symbols into a TokenInformation with false for the second flag and
        /// NullableFlowState.None; the result is returned as object for passing to
        /// CreateContentAsync.
        /// </summary>
        public static object ProvideTokenInformation(IEnumerable<ISymbol> symbols)
        {
            return new CommonSemanticQuickInfoProvider.TokenInformation(symbols.ToImmutableArray(), false, NullableFlowState.None);
        }

        /// <summary>
        /// Uses direct casts, unlike BuildItemAsync, so a tokenInformation not built by
        /// ProvideTokenInformation, or a supportedPlatforms of another type, throws
        /// InvalidCastException.
        /// </summary>
        public static Task<QuickInfoItem> CreateContentAsync(
            Workspace workspace,
            SyntaxToken token,
            SemanticModel semanticModel,
            object tokenInformation,
            object supportedPlatforms,
            CancellationToken cancellationToken)
        {
            return DotvvmSemanticQuickInfoProvider.CreateContentAsync2(
                workspace, token, semanticModel, (CommonSemanticQuickInfoProvider.TokenInformation)tokenInformation, (SupportedPlatformData)supportedPlatforms, cancellationToken
            );
        }
    }

    /// <summary>
    /// Abstract subclass used only for its static forwarding method; it is never instantiated here.
    /// </summary>
    internal abstract class DotvvmSemanticQuickInfoProvider : CommonSemanticQuickInfoProvider
    {
        internal static Task<QuickInfoItem> CreateContentAsync2(
            Workspace workspace,
            SyntaxToken token,
            SemanticModel semanticModel,
            TokenInformation tokenInformation,
            SupportedPlatformData supportedPlatforms,
            CancellationToken cancellationToken)
        {
            // Takes the services of the workspace's current solution and swaps the token and
            // semantic model into the base method's order, passing default options.
            return CreateContentAsync(workspace.CurrentSolution.Services, semanticModel, token, tokenInformation, supportedPlatforms, options: default, cancellationToken);
        }
    }
}
