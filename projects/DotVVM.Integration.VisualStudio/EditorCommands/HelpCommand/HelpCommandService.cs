/*
 * Finds the online help link for whatever is under the caret in a dothtml view and launches it.
 * The method reads the HTML editor tree, works out whether the caret is on an attribute or in an
 * opening tag, and looks up the description URL for that element or attribute. It returns true
 * only when it found an absolute URL and passed it to helpStarter.
 */
using System;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.WebTools.Languages.Html.Editor.Document;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Html.Tree.Utility;

namespace DotVVM.Integration.VisualStudio.EditorCommands.HelpCommand
{
    [Export]
    public class HelpCommandService
    {

        public bool GoToOnlineHelp(ITextView textView, Func<string, System.Diagnostics.Process> helpStarter)
        {
            // A view without an HTML editor document yields a null tree, and the method returns
            // false without doing anything.
            var document = HtmlEditorDocument.TryFromTextView(textView);
            var tree = document?.HtmlEditorTree;
            if (tree == null)
            {
                return false;
            }

            // Converts the caret's buffer offset into a position type. It also outputs the element
            // and attribute nodes at that position.
            var position = tree.GetPositionElement(textView.Caret.Position.BufferPosition.Position,
                out var elementNode,
                out var attributeNode);

            var info = HtmlTreeHandler.GetInfo(elementNode);
            string link;
            switch (position)
            {
                case HtmlPositionType.Attribute:
                    // On an attribute, the URL comes from that attribute's description, found by
                    // its qualified name. Any missing step in the chain gives null.
                    link = info?.GetAttribute(attributeNode.QualifiedName)?.Description?.Url;
                    break;
                case HtmlPositionType.OpenTagContent:
                    // Inside an opening tag but not on an attribute, the element's own description
                    // URL is used.
                    link = info?.Description?.Url;
                    break;
                default:
                    link = null;
                    break;
            }

            // Only absolute URIs are opened. A relative value such as "controls/button" fails
            // TryCreate, and the method then returns false.
            if (!string.IsNullOrEmpty(link) && Uri.TryCreate(link, UriKind.Absolute, out var uri))
            {
                helpStarter.Invoke(link);
                return true;
            }

            return false;
        }
    }
}
