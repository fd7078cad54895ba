/*
 * Two MEF-exported editor actions for DOTHTML views. EnsureHtmlTreeReady makes the HTML editor
 * tree drop its artifacts and fully reparse. FixDothtmlElementCasingAsync gets the syntax tree and
 * control resolver, then walks every element within one undo unit and one text edit. It rewrites
 * control tag names, attribute names and inner-element property names to the casing that the
 * control metadata declares. Elements and attributes that do not resolve are left as written.
 */
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.WebTools.Languages.Html.Editor.Document;
using System.ComponentModel.Composition;
using DotVVM.Framework.Controls;

namespace DotVVM.Integration.VisualStudio.EditorCommands.FormatCommand
{
    [Export]
    public class DothtmlFormatCommandService
    {
        private readonly IUndoContextService undoContextService;
        private readonly IDothtmlCompletionContextProvider dothtmlCompletionContextProvider;

        [ImportingConstructor]
        public DothtmlFormatCommandService(IUndoContextService undoContextService, IDothtmlCompletionContextProvider dothtmlCompletionContextProvider)
        {
            this.undoContextService = undoContextService;
            this.dothtmlCompletionContextProvider = dothtmlCompletionContextProvider;
        }

        public bool EnsureHtmlTreeReady(ITextView textView)
        {
            // Returns false when the view has no DOTHTML buffer or no HTML editor document over
            // it, so callers can tell that no reparse was requested.
            var dothtmlBuffer = textView.TextBuffer.GetDothtmlBuffer();
            if (dothtmlBuffer == null) return false;

            var documentOrDefault = HtmlEditorDocument.TryFromTextBuffer(dothtmlBuffer);
            if (documentOrDefault == null) return false;
            // this must rebuild the document:
            documentOrDefault.HtmlEditorTree.ArtifactCollection.Clear();
            documentOrDefault.HtmlEditorTree.InvalidateAll();
            documentOrDefault.HtmlEditorTree.RequestFullParse();
            return true;
        }

        public async Task<bool> FixDothtmlElementCasingAsync(ITextView textView)
        {
            var context = await this.dothtmlCompletionContextProvider.GetContextAsync(textView);

            // All changes go into one undo context and one ITextEdit, so the formatting undoes as
            // a single step. On any exception the edit is cancelled, so nothing is applied, and
            // the exception is rethrown.
            using (this.undoContextService.Create("Format DOTHTML File"))
            {
                var edit = textView.TextBuffer.CreateEdit();
                try
                {
                    foreach (var element in context.SyntaxTree.EnumerateNodes().OfType<DothtmlElementNode>())
                    {
                        this.FixElement(edit, context.ControlResolver, element);
                    }

                    // Every span was computed from the tree taken before editing; the ITextEdit
                    // applies them together against the snapshot it was created on.
                    edit.Apply();
                }
                catch (System.Exception)
                {
                    edit.Cancel();
                    throw;
                }
            }

            return true;
        }

        private void FixElement(ITextEdit edit, DesignTimeControlResolver controlResolver, DothtmlElementNode element)
        {
            // Elements whose tag does not resolve to control metadata are skipped here, along with
            // their attributes and property children.
            var metadata = (DesignTimeControlMetadata)controlResolver.ResolveControl(element.TagPrefix, element.TagName, out _);
            if (metadata == null) {
                return;
            }

            this.FixElementTagNameIfIncorrect(edit, element, metadata);

            foreach (var attribute in element.Attributes)
            {
                this.FixKnownAttributeProperty(edit, controlResolver, metadata, attribute);
            }

            // Direct child elements may be property elements; only those matching a property
            // mapped as InnerElement are renamed.
            foreach (var child in element.Content.OfType<DothtmlElementNode>())
            {
                this.FixElementPropertyIfIncorrect(edit, metadata, child);
            }
        }

        private void FixElementPropertyIfIncorrect(ITextEdit edit, DesignTimeControlMetadata metadata, DothtmlElementNode child)
        {
            if (metadata.TryGetProperty(child.FullTagName, out var property))
            {
                if (property.MarkupOptions.MappingMode.HasFlag(MappingMode.InnerElement) && property.Name != child.FullTagName)
                {
                    // Opening and closing tag names are both rewritten so they stay matched; when
                    // there is no end tag, only the opening name changes.
                    edit.FixCapitalization(child.TagNameNode.NameToken.GetSpan(), property.Name);
                    if (child.CorrespondingEndTag != null)
                    {
                        edit.FixCapitalization(child.CorrespondingEndTag.TagNameNode.NameToken.GetSpan(), property.Name);
                    }
                }
            }
        }

        private void FixKnownAttributeProperty(ITextEdit edit, DesignTimeControlResolver controlResolver, DesignTimeControlMetadata metadata, DothtmlAttributeNode attribute)
        {
            var property = controlResolver.FindProperty(metadata, attribute.GetFullName(), MappingMode.Attribute) as DesignTimeControlAttributeDescriptor;
            if (property == null)
            {
                return;
            }

            var originalSpan = attribute.AttributeNameNode.NameToken.GetSpan();
            // Only a markup name of the same length as the written one is used, because the fix
            // changes casing only; for example, "text" can become "Text" but not a longer alias.
            var firstFix = property.GetPossibleMarkupNames().FirstOrDefault(fix => fix.Length == originalSpan.Length);
            if (firstFix != null)
            {
                edit.FixCapitalization(originalSpan, firstFix);
            }
        }


        private void FixElementTagNameIfIncorrect(ITextEdit edit, DothtmlElementNode element, DesignTimeControlMetadata metadata)
        {
            // Uses the first declared full tag name, such as "dot:TextBox". Nothing changes when
            // the names already match or when the element has no prefix.
            var fullTagName = metadata.FullTagNames.FirstOrDefault();
            if (fullTagName == null || fullTagName == element.FullTagName || string.IsNullOrEmpty(element.TagPrefix))
                return;
            // Splits at the first colon, so "dot:TextBox" gives prefix "dot" and name "TextBox";
            // each part fixes its own span.
            var tagPrefix = fullTagName.Substring(0, fullTagName.IndexOf(":", System.StringComparison.Ordinal));
            var tagName = fullTagName.Substring(fullTagName.IndexOf(":", System.StringComparison.Ordinal) + 1);
            edit.FixCapitalization(element.TagPrefixNode.GetCoreSpan(), tagPrefix);
            edit.FixCapitalization(element.TagNameNode.GetCoreSpan(), tagName);
        }
    }
}
