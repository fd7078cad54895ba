/*
 * Keeps the resolved design-time control tree of one dothtml file and rebuilds it lazily from the
 * syntax tree held in the processed-files cache. GetRootAsync compares the stored Version with the
 * cache's version and resolves again when the cache is newer or when OnCompletionRefresh has set
 * the force flag. On success it stores the root, syntax tree and resolver, plus the expression
 * hosts a visitor collects; on failure it clears all four. All the query methods go through
 * GetRootAsync, so any of them may trigger a new resolve. ResolvedTreeData carries the outcome of
 * one attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using static DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.FunctionalExtensions;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimeTree
    {
        public IProcessedFilesCache ProcessedFilesCache { get; }

        public IDesignTimeResolverProvider ResolverProvider { get; }

        /// <summary>
        /// Makes the next GetRootAsync resolve even when the version is unchanged; GetRootAsync
        /// clears it on every call.
        /// </summary>
        bool _forceRefresh;

        /// <summary>
        /// Null before the first resolve and after a failed one.
        /// </summary>
        List<IDothtmlExpressionHost> _expressionHosts;

        DesignTimeTreeRoot _root;
        #region Services

        /// <summary>
        /// Gives null, not an empty list, when the tree could not be resolved; the two methods
        /// below behave the same way.
        /// </summary>
        public async Task<List<DesignTimeBinding>> GetBindingsAsync()
        {
            return (await GetExpressionsHostsAsync())?.OfType<DesignTimeBinding>().ToList();
        }

        public async Task<List<DesignTimeImportDirective>> GetImportDirectivesAsync()
        {
            return (await GetExpressionsHostsAsync())?.OfType<DesignTimeImportDirective>().ToList();
        }

        public async Task<List<DesignTimeServiceInjectDirective>> GetServiceInjectDirectivesAsync()
        {
            return (await GetExpressionsHostsAsync())?.OfType<DesignTimeServiceInjectDirective>().ToList();
        }
        #endregion


        public DesignTimeTree(string fullFileName,
            IProcessedFilesCache filesCache,
            IDesignTimeResolverProvider resolverProvider)
        {
            ProcessedFilesCache = filesCache;
            ResolverProvider = resolverProvider;

            // The normalized name is the key for both cache lookups and the resolver provider. For
            // example, "C:\app\a.dothtml" becomes "C:/app/a.dothtml".
            FileName = fullFileName.Replace('\\', '/');
        }

        /// <summary>
        /// Has an event-handler signature so it can be subscribed to an event; it only sets the
        /// flag and leaves the work to the next GetRootAsync.
        /// </summary>
        public void OnCompletionRefresh(object sender, EventArgs e)
        {
            _forceRefresh = true;
        }

        #region Public\External API to get properties and resolve bindings

        public async Task<DesignTimeBinding> GetBinding(DothtmlBindingNode bindingNode)
        {
            if (bindingNode == null) return null;
            // Resolving first keeps TreeResolver in step with the current version. TreeResolver is
            // null after a failed resolve.
            if (await GetRootAsync() == null) return null;
            if (TreeResolver == null) return null;

            return TreeResolver.BindingRegistry.GetBindingByNode(bindingNode);
        }

        public async Task<IDothtmlExpressionHost> GetExpressionHostAsync(int cursorPosition)
        {
            // If no host contains the position, SingleOrDefault returns null; if more than one
            // does, it throws InvalidOperationException.
            return (await GetExpressionsHostsAsync())?.SingleOrDefault((eh) => eh.ContainerRange.ContainsPosition(cursorPosition, TextRangeInclusion.Start));
        }

        public async Task<List<IDothtmlExpressionHost>> GetExpressionsHostsAsync()
        {
            var root = await GetRootAsync();
            if (root == null)
                return null;

            return _expressionHosts;
        }

        public DesignTimeControlTreeResolver TreeResolver { get; private set; }

        public DothtmlRootNode SyntaxTreeRoot { get; private set; }

        public string FileName { get; }

        /// <summary>
        /// Starting at -2 forces a resolve on the first call unless the cache reports a version of
        /// -2 or lower.
        /// </summary>
        public int Version { get; private set; } = -2;

        public async Task<DesignTimeTreeRoot> GetRootAsync()
        {
            // Version later stores the value read here. If the cache changes during the await
            // below, the next call sees a newer version and resolves again.
            var syntaxTree = ProcessedFilesCache.GetSyntaxTree(FileName);
            var newVersion = ProcessedFilesCache.GetVersion(FileName);
            // Example: with Version 5, cache version 5 and no force flag, the cached _root comes
            // back, which can be null if the last resolve failed. If the cache reports 6, the file
            // is resolved again.
            if (Version >= newVersion && !_forceRefresh)
            {
                _forceRefresh = false;
                return _root;
            }
            _forceRefresh = false;

            var resolvedData = await TryResolveControlTreeAsync(FileName, syntaxTree);

            if (resolvedData.IsSuccess)
            {
                Version = newVersion;
                _root = resolvedData.Root;
                SyntaxTreeRoot = syntaxTree;
                TreeResolver = resolvedData.TreeResolver;
                var expressionHostAggregatingVisitor = new ExpressionHostAggregatingVisitor();
                _root.Accept(expressionHostAggregatingVisitor);
                _expressionHosts = expressionHostAggregatingVisitor.ExpressionHosts;
                resolvedData.TreeResolver.BindingRegistry.MarkNewVersion();
            }
            else
            {
                // Version still advances on failure, so a failing version is not retried until the
                // cache version grows or a refresh is forced.
                Version = newVersion;
                _root = null;
                SyntaxTreeRoot = null;
                TreeResolver = null;
                _expressionHosts = null;
            }

            return _root;
        }

        #endregion

        #region Parser Execution
        private async Task<ResolvedTreeData> TryResolveControlTreeAsync(
            string fullFileName,
            DothtmlRootNode syntaxTree)
        {
            var resolver = await ResolverProvider.GetControlTreeResolverAsync(FileName);
            // Because the check is "!= true", a null anywhere in the chain also counts as not
            // referenced. This path returns a failure result without throwing.
            if (resolver == null || resolver.ControlResolver?.TypeFinder?.IsDotvvmReferenced() != true)
                return ResolvedTreeData.CreateFail(new Exception("Tree does not reference dotvvm."));

            try
            {
                // Any exception from resolving or from bulk binding resolution is turned into a
                // failed result instead of reaching the caller.
                var root = resolver.ResolveTree(syntaxTree, fullFileName).CastTo<DesignTimeTreeRoot>();
                resolver.BindingRegistry.ResolveBulkOperation();
                return ResolvedTreeData.CreateSuccess(root, resolver);
            }
            catch (Exception e)
            {
                return ResolvedTreeData.CreateFail(e);
            }
        }

        #endregion
    }

    /// <summary>
    /// Only results made by CreateFail carry an Exception; on failure, Root and TreeResolver are
    /// null.
    /// </summary>
    public class ResolvedTreeData
    {
        public DesignTimeTreeRoot Root { get; }

        public DesignTimeControlTreeResolver TreeResolver { get; }

        public Exception Exception { get; }

        public bool IsSuccess { get; }


        ResolvedTreeData(DesignTimeTreeRoot designTimeTreeRoot, DesignTimeControlTreeResolver resolver, bool isSuccess)
        {
            Root = designTimeTreeRoot;
            TreeResolver = resolver;
            IsSuccess = isSuccess;
        }


        ResolvedTreeData(DesignTimeTreeRoot designTimeTreeRoot, DesignTimeControlTreeResolver resolver, Exception exception)
        {
            Root = designTimeTreeRoot;
            TreeResolver = resolver;
            Exception = exception;
            IsSuccess = false;
        }

        public static ResolvedTreeData CreateFail(Exception exception)
        {
            return new ResolvedTreeData(null, null, exception);
        }

        public static ResolvedTreeData CreateSuccess(DesignTimeTreeRoot designTimeTreeRoot, DesignTimeControlTreeResolver resolver)
        {
            return new ResolvedTreeData(designTimeTreeRoot, resolver, true);
        }

    }
}
