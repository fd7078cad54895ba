/*
 * Runs when an interactive dothtml text view is created. Through reflection, it replaces the HTML
 * editor's cached IHtmlSchemaManager export, in WebEditor's private static export cache, with a
 * DotvvmSchemaManager wrapping the current one. Every new view runs this, but the type check
 * leaves an already replaced entry alone.
 */
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using Microsoft.WebTools.Languages.Shared.Editor.Host;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    [Export(typeof(IVsTextViewCreationListener))]
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    public class HtmlSchemaManagerReplacer : IVsTextViewCreationListener
    {
        public void VsTextViewCreated(IVsTextView textViewAdapter)
        {
            InjectDothtmlSchema();
        }

        private void InjectDothtmlSchema()
        {
            var field = "s_cachedExports";
            // The private static field is found by name, and GetField returns null if no field of
            // that name and binding exists.
            var cache = typeof(WebEditor).GetField(field, BindingFlags.NonPublic | BindingFlags.Static);

            // The current manager is read first so the replacement can wrap it.
            var cacheValue = WebEditor.GetCachedExport<IHtmlSchemaManager>();
            // Without this check, each new view would wrap the previous wrapper again.
            if (cacheValue is DotvvmSchemaManager) return; // already done

            (cache.GetValue(null) as IDictionary<Type, object>)[typeof(IHtmlSchemaManager)] = new DotvvmSchemaManager(cacheValue);
        }
    }
}
