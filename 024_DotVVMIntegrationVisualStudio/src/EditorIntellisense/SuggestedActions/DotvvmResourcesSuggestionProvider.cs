/*
 * Offers a light bulb action that turns an empty script element into a DotVVM RequiredResource
 * control when its src matches a script resource in the project's DotVVM configuration.
 * ReplaceWith performs the whole check and builds the replacement markup; a null result means no
 * action. The availability check and the action list both call ReplaceWith. The configuration is
 * found through the project containing the buffer, using services set in InjectDependencies, which
 * must run before either check. The nested action swaps the element's full text span for the
 * prepared markup.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.ResourceManagement;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.Infrastructure;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Utility;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Web.Editor.Attributes;
using Microsoft.Web.Editor;
using Microsoft.Web.Editor.Composition;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    public class DotvvmResourcesSuggestionProvider : DothtmlSuggestedActionProviderBase
    {
        DotvvmConfigurationProvider configurationProvider;
        IProjectSystemService projectSystemService;

        protected override void InjectDependencies()
        {
            configurationProvider = ComponentLocator<DotvvmConfigurationProvider>.Import();
            projectSystemService = ComponentLocator<IProjectSystemService>.Import();
        }

        protected override IEnumerable<ISuggestedAction> GetSuggestedActionsCore(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            var replace = ReplaceWith(element, textBuffer);
            if (replace != null)
                yield return new ReplaceElementSuggestedAction(textView, textBuffer, element, attribute, caretPosition, replace);
        }

        protected override bool HasSuggestedActionsCore(ITextView textView, ITextBuffer textBuffer, int caretPosition, ElementNode element, AttributeNode attribute, HtmlPositionType positionType)
        {
            return ReplaceWith(element, textBuffer) != null;
        }

        DotvvmConfiguration GetConfiguration(ITextBuffer textBuffer)
        {
            var projectInfo = projectSystemService.GetContainingFileProject(textBuffer);
            return configurationProvider.GetConfiguration(projectInfo);
        }

        /// <summary>
        /// Returns the replacement markup or null. For example, &lt;script
        /// src="~/app.js"&gt;&lt;/script&gt; with a resource named app whose file location is
        /// ~/app.js yields &lt;dot:RequiredResource Name="app" /&gt;. Non-whitespace text between
        /// the tags, a missing src, or no matching script resource gives null.
        /// </summary>
        string ReplaceWith(ElementNode element, ITextBuffer buffer)
        {
            var configuration = GetConfiguration(buffer);
            var textSnapshot = buffer.CurrentSnapshot;

            // The qualified name must be exactly script, and the inner text is read from the
            // current snapshot, so an element with only whitespace inside still qualifies.
            if (element.QualifiedName == "script" && element.GetAttribute("src") is var attr && attr != null && string.IsNullOrWhiteSpace(textSnapshot.GetText(element.InnerRange.ToSpan())))
            {
                var src = element.GetAttribute("src").Value;

                // The first resource in dictionary order that is a script resource and has any
                // location equal to src wins. When none matches, FirstOrDefault yields a default
                // pair whose Value is null.
                var res = configuration.Resources.Resources.FirstOrDefault(r =>
                    r.Value.Is<ScriptResource>() &&
                    r.Value.CastTo<ILinkResource>().GetLocations().Any(c => ResourceLocationMatches(c, src)));
                if (res.Value == null)
                    return null;

                return $"<dot:RequiredResource Name=\"{res.Key}\" />";
            }
            return null;
        }

        /// <summary>
        /// Compares by exact string equality against a file path or URL, with no path
        /// normalization, so ~/app.js and /app.js differ; other location kinds never match.
        /// </summary>
        bool ResourceLocationMatches(IResourceLocation resourceLocation, string referencePath)
        {
            switch (resourceLocation)
            {
                case FileResourceLocation f:
                    return referencePath == f.FilePath;
                case UrlResourceLocation u:
                    return referencePath == u.Url;
                default:
                    return false;
            }
        }

        class ReplaceElementSuggestedAction : BaseHtmlSuggestedAction
        {
            static readonly System.Guid actionId = new System.Guid("AF3CA9D2-A798-4ECE-B7A6-7DD057076DCF");
            readonly string suggestion;

            public ReplaceElementSuggestedAction(ITextView textView, ITextBuffer textBuffer, ElementNode elementNode,
                AttributeNode attributesNode, int caretPosition, string suggestion)
                : base(textView, textBuffer, elementNode, attributesNode, caretPosition, "use dotvvm resources: " + suggestion, actionId)
            {
                this.suggestion = suggestion;
            }

            public override System.Threading.Tasks.Task InvokeAsync(System.Threading.CancellationToken cancellationToken)
            {
                // Replaces from the start of the opening tag to the end of the closing tag, so the
                // whole element, attributes included, is discarded.
                TextBuffer.Replace(Span.FromBounds(Element.Start, Element.End), suggestion);
                return System.Threading.Tasks.Task.CompletedTask;
            }
        }
    }
}
