/*
 * Runs each time an interactive dothtml text view is created. It swaps the web editor's cached
 * IHtmlSchemaManager export for a DotvvmSchemaManager built around the existing manager. To do
 * this it writes into the editor's non-public static export cache through reflection.
 */
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using Microsoft.WebTools.Languages.Shared.Editor.Host;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using Microsoft.VisualStudio.Text.Editor;
using System.Reflection;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    [Export(typeof(IVsTextViewCreationListener))]
    [ContentType("dothtml")]
    [TextViewRoleAttribute(PredefinedTextViewRoles.Interactive)]
    public class HtmlSchemaManagerReplacer : IVsTextViewCreationListener
    {
        public void VsTextViewCreated(IVsTextView textViewAdapter)
        {
            InjectDothtmlSchema();
        }

        private void InjectDothtmlSchema()
        {
            var cachedExportsFieldName = "s_cachedExports";
            // Reads the private static s_cachedExports field of WebEditor, the cache that
            // GetCachedExport results come from.
            var cachedExportsField = typeof(WebEditor).GetField(cachedExportsFieldName, BindingFlags.Static | BindingFlags.NonPublic);
            var schemaManager = WebEditor.GetCachedExport<IHtmlSchemaManager>();
            // After the first view the cache already holds the wrapper, so later views return here
            // instead of wrapping it again.
            if (schemaManager is DotvvmSchemaManager)
                return;

            var cache = cachedExportsField.GetValue(null) as IDictionary<Type, Object>;
            // The current manager is fetched before being overwritten, so the wrapper is given the
            // original manager rather than itself.
            cache[typeof(IHtmlSchemaManager)] = new DotvvmSchemaManager(schemaManager);
        }
    }
}
