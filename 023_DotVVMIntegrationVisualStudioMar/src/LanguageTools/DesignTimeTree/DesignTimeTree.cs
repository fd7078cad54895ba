/*
 * Resolves a DotHTML file into a design-time control tree and caches the result per file version,
 * so that bindings, directives and expression hosts can be looked up for editor features. Each
 * public accessor first goes through GetRootAsync, which compares the cached Version with the
 * version reported by ProcessedFilesCache and re-resolves only when the file changed or
 * OnCompletionRefresh forced it. A successful resolve replaces the root, syntax tree, resolver and
 * collected expression hosts together. A failed resolve clears all of them to null.
 * TryResolveControlTreeAsync wraps the resolver call and turns every failure into a
 * ResolvedTreeData failure result instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using DotVVM.Integration.VisualStudio.Telemetry.Profiling;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimeTree
    {
        /// <summary>
        /// Set by OnCompletionRefresh so that the next GetRootAsync re-resolves even when the file
        /// version has not changed.
        /// </summary>
        private bool _forceRefresh;
        /// <summary>
        /// Expression hosts collected from the last successfully resolved root; null while no valid
        /// tree exists.
        /// </summary>
        private List<IDothtmlExpressionHost> _expressionHosts;
        private DesignTimeTreeRoot _root;

        /// <summary>
        /// Starts at -2 so the first GetRootAsync call resolves whenever the cache reports a
        /// version above -2.
        /// </summary>
        public int Version { get; private set; } = -2;
        public IProcessedFilesCache ProcessedFilesCache { get; }
        public IDesignTimeResolverProvider ResolverProvider { get; }

        public async Task<List<DesignTimeBinding>> GetBindingsAsync() => (await GetExpressionsHostsAsync())?.OfType<DesignTimeBinding>().ToList();
        public async Task<List<DesignTimeImportDirective>> GetImportDirectivesAsync() => (await GetExpressionsHostsAsync())?.OfType<DesignTimeImportDirective>().ToList();
        public async Task<List<DesignTimeServiceInjectDirective>> GetServiceInjectDirectivesAsync() => (await GetExpressionsHostsAsync())?.OfType<DesignTimeServiceInjectDirective>().ToList();

        public DesignTimeControlTreeResolver TreeResolver { get; private set; }
        public DothtmlRootNode SyntaxTreeRoot { get; private set; }
        public string FileName { get; }

        public DesignTimeTree(string fullFileName, IProcessedFilesCache filesCache, IDesignTimeResolverProvider resolverProvider)
        {
            ProcessedFilesCache = filesCache;
            ResolverProvider = resolverProvider;

            // Backslashes become forward slashes, so the same normalized key is used for the file
            // cache and the resolver provider.
            FileName = fullFileName.Replace('\\', '/');
        }

        /// <summary>
        /// Has the event-handler signature; it only raises the flag, and the actual re-resolve is
        /// deferred until the next accessor call.
        /// </summary>
        public void OnCompletionRefresh(object sender, EventArgs e)
        {
            _forceRefresh = true;
        }

        public async Task<DesignTimeBinding> GetBinding(DothtmlBindingNode bindingNode)
        {
            if (bindingNode == null)
            {
                return null;
            }

            // Awaiting GetRootAsync brings TreeResolver up to date first, so the lookup uses the
            // binding registry of the current tree.
            if ((await GetRootAsync()) == null || TreeResolver == null)
            {
                return null;
            }

            return TreeResolver.BindingRegistry.GetBindingByNode(bindingNode);
        }

        public async Task<IDothtmlExpressionHost> GetExpressionHostAsync(int cursorPosition)
        {
            // SingleOrDefault throws when more than one host range contains the position, and
            // returns null when none does.
            return (await GetExpressionsHostsAsync())?.SingleOrDefault(eh => eh.ContainerRange.ContainsPosition(cursorPosition, TextRangeInclusion.Start));
        }


        public async Task<List<IDothtmlExpressionHost>> GetExpressionsHostsAsync()
        {
            if ((await GetRootAsync()) == null)
            {
                return null;
            }

            return _expressionHosts;
        }

        public async Task<DesignTimeTreeRoot> GetRootAsync()
        {
            return await Profiler.TrackAsync(async () =>
            {
                var syntaxTree = this.ProcessedFilesCache.GetSyntaxTree(FileName);
                var newVersion = ProcessedFilesCache.GetVersion(FileName);
                // The cached root is reused only when it is at least as new as the cache and no
                // refresh was requested.
                if (Version >= newVersion && !_forceRefresh)
                {
                    _forceRefresh = false;
                    return _root;
                }

                _forceRefresh = false;

                // Version is updated on failure as well, so a file that fails to resolve is not
                // retried until its cache version grows or a refresh is forced.
                var resolvingResult = await TryResolveControlTreeAsync(FileName, syntaxTree);
                if (resolvingResult.IsSuccess)
                {
                    Version = newVersion;
                    _root = resolvingResult.Root;
                    SyntaxTreeRoot = syntaxTree;
                    TreeResolver = resolvingResult.TreeResolver;

                    // load related nodes to internal caches
                    var visitor = new ExpressionHostAggregatingVisitor();
                    _root.Accept(visitor);
                    _expressionHosts = visitor.ExpressionHosts;
                    // Called only on the success path, after the new root and hosts are in place.
                    resolvingResult.TreeResolver.BindingRegistry.MarkNewVersion();
                }
                else
                {
                    Version = newVersion;
                    _root = null;
                    SyntaxTreeRoot = null;
                    TreeResolver = null;
                    _expressionHosts = null;
                }

                return _root;
            });
        }

        /// <summary>
        /// Tries to resolve tree, no throws.
        /// </summary>
        /// <returns>Failed result if resolving failed</returns>
        private async Task<ResolvedTreeData> TryResolveControlTreeAsync(string fullFileName, DothtmlRootNode syntaxTree)
        {
            using (Profiler.Track())
            {
                // The resolver is looked up by the normalized FileName, while ResolveTree below
                // receives the path argument; the only caller passes the same value for both.
                var treeResolver = await ResolverProvider.GetControlTreeResolverAsync(this.FileName);

                // Resolving is skipped when there is no resolver, when it has no control resolver,
                // or when IsDotvvmReferenced does not return true.
                if (treeResolver == null || treeResolver.ControlResolver?.IsDotvvmReferenced() != true)
                {
                    return ResolvedTreeData.CreateFail();
                }

                try
                {
                    var treeRoot = Profiler.Track(() => treeResolver.ResolveTree(syntaxTree, fullFileName).CastTo<DesignTimeTreeRoot>(), "DOTVVM FRAMEWORK: ResolveTree");
                    // Runs only after the whole tree has resolved, and before the result is
                    // reported as a success.
                    treeResolver.BindingRegistry.ResolveBulkOperation();

                    return ResolvedTreeData.CreateSuccess(treeRoot, treeResolver);
                }
                catch (Exception)
                {
                    return ResolvedTreeData.CreateFail();
                }
            }
        }
    }

    /// <summary>
    /// The constructor is private, so the factories are the only way to create a result, and a
    /// failed result always has a null Root and TreeResolver.
    /// </summary>
    public class ResolvedTreeData
    {
        private ResolvedTreeData(DesignTimeTreeRoot designTimeTreeRoot, DesignTimeControlTreeResolver resolver, bool isSuccess)
        {
            Root = designTimeTreeRoot;
            TreeResolver = resolver;
            IsSuccess = isSuccess;
        }

        public static ResolvedTreeData CreateFail()
        {
            return new ResolvedTreeData(null, null, false);
        }

        public static ResolvedTreeData CreateSuccess(DesignTimeTreeRoot designTimeTreeRoot, DesignTimeControlTreeResolver resolver)
        {
            return new ResolvedTreeData(designTimeTreeRoot, resolver, true);
        }

        public DesignTimeTreeRoot Root { get; }
        public DesignTimeControlTreeResolver TreeResolver { get; }
        public bool IsSuccess { get; }
    }
}
