/*
 * Hooks dothtml support into the web editor's internals through reflection. InjectDothtmlSchema
 * replaces the cached IHtmlSchemaManager export with a wrapping manager that answers dothtml
 * schema URIs with DothtmlSchema and forwards everything else to the wrapped manager.
 * InjectTaskUpdateTaskUpdateListener starts a background thread that waits on a tree update task's
 * completion event and passes each element added by queued tree changes to a caller's handler.
 * Both depend on private member and type names in the editor assemblies; when a name is not found,
 * the reflection lookup returns null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Editor.Schemas.Interfaces;
using Microsoft.Html.Editor.Tree;
using Microsoft.Web.Editor.Host;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public static class DothtmlSchemaInjecter
    {
        public static void InjectDothtmlSchema()
        {
            // Reads WebEditor's private static export cache; overwriting an entry there changes
            // what later GetCachedExport calls return for that type.
            var cachedExportsField = typeof(WebEditor).GetField("_cachedExports", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            var schemaManager = WebEditor.GetCachedExport<IHtmlSchemaManager>();
            // Returning when the cached manager is already the wrapper keeps repeated calls from
            // wrapping the wrapper again.
            if (schemaManager is DotvvmSchemaManager)
                return;
            (cachedExportsField.GetValue(null) as IDictionary<Type, object>)[typeof(IHtmlSchemaManager)] = new DotvvmSchemaManager(schemaManager);
        }

        public static void InjectTaskUpdateTaskUpdateListener(HtmlEditorTree tree, Action<ElementNode> handler)
        {
            // Gets the tree's private update task object, then its private queue of background
            // parsing results and the completion event declared on the task's base type.
            var updateTaskODataContext = typeof(HtmlEditorTree).GetProperty("TreeUpdateTask", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tree);
            var queue = updateTaskODataContext.GetType().GetField("_backgroundParsingResults", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(updateTaskODataContext) as IEnumerable;
            var resetEvent = updateTaskODataContext.GetType().BaseType.GetField("_taskCompleted", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(updateTaskODataContext) as ManualResetEventSlim;

            // The loop never exits; the thread is marked as a background thread so it does not
            // keep the process alive.
            var thread = new Thread(() =>
            {
                while (true)
                {
                    // Wait returns at once while the event stays set, so the queue is rescanned on
                    // each pass until the event is reset.
                    resetEvent.Wait();
                    // Copying the queue with ToArray first means the loop enumerates a snapshot
                    // rather than the editor's live collection.
                    foreach (var delQueue in queue.Cast<object>().ToArray())
                    {
                        var delQueueType = delQueue.GetType();
                        // Only entries whose runtime type is named HtmlTreeChanges are read for a
                        // ChangeQueue; other parsing results are skipped.
                        if (delQueueType.Name == "HtmlTreeChanges")
                        {
                            foreach (var change in (delQueueType.GetProperty("ChangeQueue").GetValue(delQueue) as IEnumerable).Cast<object>().ToArray())
                            {
                                HandleNewElements(change, handler);
                            }
                        }
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Runs on the listener thread. Only changes whose runtime type is named
        /// HtmlTreeChange_ElementsChanged are handled; each of their added elements goes to the
        /// handler in order, and other change types are ignored.
        /// </summary>
        private static void HandleNewElements(object changeObject, Action<ElementNode> handler)
        {
            var changeObjectType = changeObject.GetType();
            if (changeObjectType.Name == "HtmlTreeChange_ElementsChanged")
            {
                var addedElements = changeObjectType.GetProperty("AddedElements", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).GetValue(changeObject) as IEnumerable<ElementNode>;

                foreach (var newNode in addedElements.ToArray())
                {
                    handler.Invoke(newNode);
                }
            }
        }

        public static IHtmlElementInfo FindElementInfo(ElementNode element, string name)
        {
            return null;
        }

        /// <summary>
        /// Decorator over the editor's original schema manager: only GetSchema, GetSchemaUri and
        /// LoadSchemaFile look at dothtml values, and the other members forward unchanged.
        /// </summary>
        class DotvvmSchemaManager : IHtmlSchemaManager
        {
            private IHtmlSchemaManager original;

            public DotvvmSchemaManager(IHtmlSchemaManager original)
            {
                this.original = original;
            }

            public IEnumerable<string> CustomAttributePrefixes => original.CustomAttributePrefixes;

            public IHtmlElementInfo EmptyElementInfo => original.EmptyElementInfo;

            public IHtmlSchema GetSchema(string uri)
            {
                // Ordinal prefix match, so every project-specific URI built by
                // DothtmlPrefixResolutionService gets a new DothtmlSchema on each call; for
                // example, the base followed by a project name matches, while the same text with a
                // different case or scheme does not.
                if (uri.StartsWith("http://dotvvm.com/dothtmlschema/", StringComparison.Ordinal))
                    return new DothtmlSchema(uri);
                return original.GetSchema(uri);
            }

            public IList<IHtmlSchemaFileInfo> GetSchemaList(Func<IHtmlSchema, bool> filter = null)
            {
                return original.GetSchemaList(filter);
            }

            public string GetSchemaUri(string friendlyName)
            {
                if (friendlyName == "Dothtml Schema")
                    throw new NotImplementedException();
                return original.GetSchemaUri(friendlyName);
            }

            public IEnumerable<IHtmlSchema> GetSupplementalSchemas(string customPrefix)
            {
                return original.GetSupplementalSchemas(customPrefix);
            }

            public IHtmlSchema LoadSchemaFile(string file)
            {
                if (file == "/NOFILE")
                    throw new Exception("NOOOOOOOOOO!!");
                return original.LoadSchemaFile(file);
            }
        }
    }
}
