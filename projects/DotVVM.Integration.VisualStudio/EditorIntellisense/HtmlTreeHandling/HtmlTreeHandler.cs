/*
 * Tags the nodes of an HTML editor tree with element infos produced by sources built from the
 * given providers. The handler registers itself under its own type on the text buffer and tree
 * root, then tags the whole tree now, on each new tree and for each batch of added elements.
 * Tagging walks a subtree and stores the first non-null info from the sources, and a per-element
 * marker keeps a subtree root from being walked twice.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using Microsoft.WebTools.Languages.Html.Editor.Tree;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Shared.Editor.Text;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public class HtmlTreeHandler
    {
        readonly IList<IElementInfoSource> infoTaggers;
        readonly IEnumerable<IElementInfoSourceProvider> elementInfoSourceProviders;

        public HtmlTreeHandler(HtmlEditorTree tree, IEnumerable<IElementInfoSourceProvider> elementInfoSourceProviders, ProjectSystem.IThreadingService threadingService)
        {
            this.elementInfoSourceProviders = elementInfoSourceProviders;
            // Sources are created synchronously because the tagging just below needs them;
            // providers returning null are dropped.
            infoTaggers = threadingService.RunBlocking(async () => await GetElementInfoTaggersAsync(tree));

            // Registration on the buffer lets TryFindHandler reach this handler from a node whose
            // root has not been tagged yet.
            tree.TextBuffer.Properties.GetOrCreateSingletonProperty(Get);

            EventHandler<EventArgs> handler = (s, e) =>
            {
                if (tree.ParseTree != null)
                {
                    tree.RootNode.Properties.GetOrCreateSingletonPropertyEx(Get);
                    HandleElement(tree.RootNode);
                    tree.RootNode.Properties.GetOrCreateSingletonPropertyEx(Get);
                }
            };
            // Called once immediately so an already parsed tree is tagged, then again for every
            // replacement tree.
            handler(null, null);
            tree.NewTree += handler;
            tree.ElementsAdded += (s, e) =>
            {
                foreach (var newElement in e.Elements) HandleElement(newElement);
            };
            if (tree.ParseTree != null && tree.RootNode.Attributes != null)
            {
                // HandleElement does no walk here if the root already carries the handled marker.
                threadingService.RunBlocking(async () =>
                {
                    await threadingService.SwitchToUiThreadAsync();
                    HandleElement(tree.RootNode);
                });
            }
        }

        void Initialize(HtmlEditorTree tree)
        {
            if (tree.ParseTree != null)
            {
                tree.RootNode.Properties.GetOrCreateSingletonPropertyEx(Get);
                HandleElement(tree.RootNode);
            }
        }

        async Task<IList<IElementInfoSource>> GetElementInfoTaggersAsync(HtmlEditorTree tree)
        {
            System.Collections.Generic.List<IElementInfoSource> resultList = new System.Collections.Generic.List<IElementInfoSource>();

            foreach (IElementInfoSourceProvider provider in this.elementInfoSourceProviders)
            {
                IElementInfoSource infoTagger = await provider.CreateAsync(tree);
                if (infoTagger != null)
                {
                    resultList.Add(infoTagger);
                }
            }
            return resultList;
        }

        public void HandleElement(ElementNode element)
        {
            element.Root.Properties.GetOrCreateSingletonPropertyEx(() => this);
            var contn = false;
            // The creator runs only while the element has no marker, so contn is true on the first
            // call per element only; children of a walked subtree are not marked themselves.
            element.Properties.GetOrCreateSingletonPropertyEx(elementHandledByHandler, () =>
            {
                contn = true;
                return this;
            });
            if (contn)
            {
                element.AcceptEx((e, p) => NewElement(e), null);
            }
        }

        public HtmlTreeHandler Get() => this;

        protected bool NewElement(ElementNode element)
        {
            // Returning false stops AcceptEx from descending, so elements already holding a
            // DotvvmElementInfo are skipped together with their subtrees.
            if (element.Properties.TryGetProperty(typeof(IHtmlElementInfo), out IHtmlElementInfo e) && e is DotvvmElementInfo) return false;
            foreach (var tagger in infoTaggers)
            {
                // The first source yielding an info wins and its cont flag decides whether the
                // walk descends; with no info from any source the walk goes on into the children.
                var tag = tagger.TryCreateElementInfo(element, out var cont);
                if (tag != null)
                {
                    element.Properties.SetPropertyEx(typeof(IHtmlElementInfo), tag);
                    return cont;
                }
            }
            return true;
        }

        static object elementHandledByHandler = new object();


        public static bool CheckElement(ElementNode? element)
        {
            // Returning false for a marked element tells a child's call that its parent is already
            // handled.
            if (element.Properties.TryGetProperty(elementHandledByHandler, out var _)) return false;
            var handler = TryFindHandler(element);
            if (handler != null)
            {
                // The recursion climbs to the highest unmarked ancestor: with R marked, child A
                // and grandchild B unmarked, checking B finds R marked, so A is handled and
                // returns true, and B, covered by A's walk, is not handled separately. An unmarked
                // root is handled itself.
                if (element.Parent == null || !CheckElement(element.Parent)) handler.HandleElement(element);
                return true;
            }
            return false;
        }
        public static HtmlTreeHandler? TryFindHandler(ElementNode element)
        {
            var root = element.Root;
            // The root is tried first; on a miss the handler is read from the snapshot's text
            // buffer and then cached on the root.
            if (root.Properties.TryGetProperty<HtmlTreeHandler>(typeof(HtmlTreeHandler), out var handler)) return handler;
            var propertyOwner = (root.TextProvider as ITextSnapshotProvider)?.Snapshot?.TextBuffer;
            if (propertyOwner != null && propertyOwner.Properties.TryGetProperty(typeof(HtmlTreeHandler), out handler))
            {
                root.Properties.GetOrCreateSingletonPropertyEx(handler.Get);
                return handler;
            }

            return null;
        }
        
        /// <summary>
        /// Gets the element's info, if the handler tagged it.
        /// </summary>
        public static IHtmlElementInfo? GetInfo(ElementNode element)
        {
            if (element == null) return null;
            CheckElement(element);
            return element.GetElementInfo();
        }
    }
}
