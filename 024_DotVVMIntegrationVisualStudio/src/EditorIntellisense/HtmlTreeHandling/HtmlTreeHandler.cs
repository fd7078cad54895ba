/*
 * Attaches DotVVM element info to the nodes of an HTML editor tree. One handler per tree builds
 * its taggers from exported providers and stores itself on the root node and text buffer, where
 * the static lookups find it. Elements reach HandleElement on new trees, on added elements, or on
 * demand through CheckElement. Each handled element is marked and its subtree walked; the first
 * tagger yielding info replaces that node's IHtmlElementInfo.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Editor.Completion.Html;
using Microsoft.Html.Editor.Schemas.Interfaces;
using Microsoft.Html.Editor.Tree;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using Microsoft.Web.Editor.Host;
using Microsoft.Web.Editor.Text;
using System.Windows.Threading;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public class HtmlTreeHandler
    {
        /// <summary>
        /// Key marking elements already passed to HandleElement; as a private object instance, no
        /// other code can use the same key.
        /// </summary>
        private static object elementHandledByHandler = new object();

        [ImportMany]
        IEnumerable<IElementInfoTaggerProvider> infoTaggerProviders;

        IElementInfoTagger[] infoTaggers;

        public HtmlTreeHandler(HtmlEditorTree tree)
        {
            WebEditor.CompositionService.SatisfyImportsOnce(this);
            // Providers may return null for a tree; those are dropped, leaving usable taggers in
            // provider order.
            infoTaggers = infoTaggerProviders.Select(p => p.Create(tree)).Where(t => t != null).ToArray();
            
            // Stores this handler under the typeof(HtmlTreeHandler) key on the root and the text
            // buffer, the two places TryFindHandler searches.
            tree.RootNode.Properties.GetOrCreateSingletonPropertyEx(Get);
            tree.TextBuffer.Properties.GetOrCreateSingletonProperty(Get);

            // A new tree may bring a new root node, so the handler is stored on it again before
            // the root is handled.
            tree.NewTree += (s, _) =>
            {
                tree.RootNode.Properties.GetOrCreateSingletonPropertyEx(Get);
                HandleElement(tree.RootNode);
            };

            tree.ElementsAdded += (s, e) =>
            {
                foreach (var element in e.Elements)
                    HandleElement(element);
            };

            // If the tree is already parsed at construction, the root is handled at
            // ApplicationIdle priority on the current dispatcher.
            if (tree.ParseTree != null && tree.RootNode.Attributes != null)
                Dispatcher.CurrentDispatcher.Invoke(() => HandleElement(tree.RootNode), DispatcherPriority.ApplicationIdle);
        }

        public void HandleElement(ElementNode element)
        {
            // handler must be stored in the root before setting the property on the elements
            var root = element.Root;
            root.Properties.GetOrCreateSingletonPropertyEx(() => this);

            // cnt turns true only when this call adds the mark, so repeated calls on the same
            // element do not walk it again.
            bool cnt = false;
            element.Properties.GetOrCreateSingletonPropertyEx(elementHandledByHandler,  () =>
            {
                cnt = true;
                return this;
            });

            if (cnt)
                element.AcceptEx((e, p) => NewElement(e), null);
        }

        public HtmlTreeHandler Get() => this; // delegate cache


        protected bool NewElement(ElementNode element)
        {
            // An element already holding DotvvmElementInfo is not retagged, and its subtree is
            // skipped.
            if (element.Properties.TryGetProperty<IHtmlElementInfo>(typeof(IHtmlElementInfo), out var oldElementInfo) && oldElementInfo is DotvvmElementInfo)
                return false;

            foreach (var tagger in infoTaggers)
            {
                // The first tagger yielding info wins, and its cnt output decides whether the walk
                // enters the children.
                var newInfo = tagger.TryCreateElementInfo(element, out var cnt);
                if (newInfo != null)
                {
                    // rewrite any possible old info
                    element.Properties.SetPropertyEx(typeof(IHtmlElementInfo), newInfo);
                    return cnt;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks element if by tag wrappers
        /// </summary>
        public static bool CheckElement(ElementNode element)
        {
            if (element.Properties.TryGetProperty(elementHandledByHandler, out object _))
                return false;

            var handler = TryFindHandler(element);
            if (handler != null)
            {
                // Walks up to the first unmarked element below a marked one: with root marked and
                // B a child of unmarked A, CheckElement(B) leads to A being handled, and B is
                // reached only through A's walk.
                if (element.Parent == null || !CheckElement(element.Parent))
                    handler.HandleElement(element);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries to find handler stored in root
        /// </summary>
        public static HtmlTreeHandler TryFindHandler(ElementNode element)
        {
            var root = element.Root;

            // root has it stored already
            if (root.Properties.TryGetProperty(typeof(HtmlTreeHandler), out HtmlTreeHandler handler))
                return handler;

            // try stored in text buffer
            var buffer = (root.TextProvider as ITextSnapshotProvider)?.Snapshot?.TextBuffer;
            // Found only on the text buffer, for example after a new root; copying it to the root
            // makes later lookups stop there.
            if (buffer != null && buffer.Properties.TryGetProperty(typeof(HtmlTreeHandler), out handler))
            {
                root.Properties.GetOrCreateSingletonPropertyEx(handler.Get);
                return handler;
            }

            return null;
        }

        /// <summary>
        /// Main interface for element resolution
        /// </summary>
        public static IHtmlElementInfo GetInfo(ElementNode element)
        {
            if (element is null)
                return null;

            // Makes sure a handler has processed the element before its info is read.
            CheckElement(element);
            return Schema.GetElementInfo(element);
        }

    }

    [Export(typeof(IElementInfoTaggerProvider))]
    public class DotvvmElementInfoHandlerProvider: IElementInfoTaggerProvider
    {
        [Import]
        DotvvmConfigurationProvider configurationProvider;
        
        [Import]
        DothtmlCompletionContextProvider contextProvider;

        [Import]
        IProjectSystemService projectSystemService;

        public IElementInfoTagger Create(HtmlEditorTree tree)
        {
            var project = projectSystemService.GetContainingFileProject(tree.TextBuffer);
            // Without a project that has properties, taggers get DotVVM's default configuration
            // and no completion context; otherwise the project's configuration is used.
            if (project == null || !project.HasProperties)
                return new DotvvmElementInfoHandler(() => DotvvmConfiguration.CreateDefault(null), tree, null);
            
            return new DotvvmElementInfoHandler(() => configurationProvider.GetConfiguration(project), tree, contextProvider);
        }
    }
}
