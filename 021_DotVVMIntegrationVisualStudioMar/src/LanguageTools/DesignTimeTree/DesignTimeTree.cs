/*
 * Holds the resolved design-time control tree for one markup file and rebuilds it lazily. A
 * rebuild happens when the processed-files cache reports a newer version or a refresh is
 * requested. Every public accessor goes through GetTreeRoot, which reads the cached syntax tree
 * and resolves it through the provider's control tree resolver. It then visits the new root to
 * collect expression hosts and marks a new binding registry version. When resolution fails, all
 * cached state is cleared, so accessors return null instead of stale results.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree {
    public class DesignTimeTree {
        private DesignTimeTreeRoot _root;
        private List<IDothtmlExpressionHost> _expressionHosts;
        /// <summary>
        /// Set by OnCompletionRefresh so that the next GetTreeRoot rebuilds even at an unchanged
        /// version; GetTreeRoot clears it on every call.
        /// </summary>
        private bool _forceRefresh;
        public IProcessedFilesCache ProcessedFilesCache { get; }
        public IDesignTimeResolverProvider ResolverProvider { get; }
        public List<DesignTimeBinding> Bindings {
            get {
                // A new filtered list is built on each access, and it is null while no tree
                // resolves.
                return GetExpressionsHosts()?.OfType<DesignTimeBinding>().ToList();
            }
        }
        public List<DesignTimeImportDirective> ImportDirectives {
            get {
                return GetExpressionsHosts()?.OfType<DesignTimeImportDirective>().ToList();
            }
        }
        public DesignTimeTreeRoot Root {
            get {
                return GetTreeRoot();
            }
        }
        public List<IDothtmlExpressionHost> ExpressionHosts {
            get {
                return GetExpressionsHosts();
            }
        }
        public DesignTimeControlTreeResolver TreeResolver { get; private set; }
        public DothtmlRootNode SyntaxTreeRoot { get; private set; }
        public string FileName { get; }
        /// <summary>
        /// Starts at -2, so the first access rebuilds whenever the cache reports a version above
        /// -2.
        /// </summary>
        public int Version { get; private set; } = -2;
        public DesignTimeTree(string fullFileName, IProcessedFilesCache filesCache, IDesignTimeResolverProvider resolverProvider) {
            ProcessedFilesCache = filesCache;
            ResolverProvider = resolverProvider;
            // Backslashes become forward slashes, and this normalized name is the key for both the
            // cache and the resolver provider.
            FileName = fullFileName.Replace('\\', '/');
        }
        public void OnCompletionRefresh(object sender, EventArgs e) {
            _forceRefresh = true;
        }
        public DesignTimeBinding GetBinding(DothtmlBindingNode bindingNode) {
            // Calling GetTreeRoot first brings TreeResolver up to date before its registry is
            // queried.
            if (GetTreeRoot() == null || bindingNode == null || TreeResolver == null) {
                return null;
            }
            return TreeResolver.BindingRegistry.GetBindingByNode(bindingNode);
        }
        public IDothtmlExpressionHost GetExpressionHost(int cursorPosition) {
            var hosts = GetExpressionsHosts();
            if (hosts == null) return null;
            // Returns null when no host range contains the position; SingleOrDefault throws when
            // more than one does.
            return hosts.SingleOrDefault(eh => eh.ContainerRange.ContainsPosition(cursorPosition));
        }
        private List<IDothtmlExpressionHost> GetExpressionsHosts() {
            if (GetTreeRoot() == null) return null;
            return _expressionHosts;
        }
        private DesignTimeTreeRoot GetTreeRoot() {
            var syntaxTree = ProcessedFilesCache.GetSyntaxTree(FileName);
            var treeVersion = ProcessedFilesCache.GetVersion(FileName);
            // The tree counts as current when the stored version is at least the cache's version
            // and no refresh is pending.
            if (Version >= treeVersion && !_forceRefresh) {
                _forceRefresh = false;
                return _root;
            }
            _forceRefresh = false;
            // Version is updated in both branches, so a file that fails is not retried on every
            // access until its cache version rises or a refresh is forced.
            if (TryResolveControlTree(FileName, syntaxTree, out var resolver, out var designTimeTreeRoot)) {
                Version = treeVersion;
                _root = designTimeTreeRoot;
                SyntaxTreeRoot = syntaxTree;
                TreeResolver = resolver;
                var expressionHostVisitor = new ExpressionHostAggregatingVisitor();
                _root.Accept(expressionHostVisitor);
                _expressionHosts = expressionHostVisitor.ExpressionHosts;
                // Runs after each successful rebuild, once the expression hosts have been
                // collected.
                resolver.BindingRegistry.MarkNewVersion();
            }
            else {
                Version = treeVersion;
                _root = null;
                SyntaxTreeRoot = null;
                TreeResolver = null;
                _expressionHosts = null;
            }
            return _root;
        }
        private bool TryResolveControlTree(string fullFileName, DothtmlRootNode syntaxTree, out DesignTimeControlTreeResolver resolver, out DesignTimeTreeRoot designTimeTreeRoot) {
            designTimeTreeRoot = null;
            resolver = null;
            var controlTreeResolver = ResolverProvider.GetControlTreeResolver(FileName);
            // A missing resolver fails, and so does one whose ControlResolver is null or does not
            // report DotVVM as referenced.
            if (controlTreeResolver == null || controlTreeResolver.ControlResolver?.IsDotvvmReferenced() != true) {
                return false;
            }
            try {
                // The bulk binding operation runs only after the tree resolves. An exception in
                // either step reports failure, and the out values stay null.
                designTimeTreeRoot = controlTreeResolver.ResolveTree(syntaxTree, fullFileName).CastTo<DesignTimeTreeRoot>();
                controlTreeResolver.BindingRegistry.ResolveBulkOperation();
                resolver = controlTreeResolver;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }
    }
}
