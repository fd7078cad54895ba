/*
 * Offers a light-bulb action that replaces an empty `<script src=…>` element with a
 * `<dot:RequiredResource>` tag when the src matches a script resource registered in the DotVVM
 * configuration. Both entry points call ReplaceWithAsync. It loads the configuration for the
 * buffer's project, checks the element, scans the registered resources and returns the replacement
 * markup or null. The nested action then overwrites the whole element with that markup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.ResourceManagement;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions
{
    [Export(typeof(IDothtmlSuggestedActionProvider))]
    public class DotvvmResourcesSuggestionProvider : IDothtmlSuggestedActionProvider
    {
        DotvvmConfigurationProvider configurationProvider;
        IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public DotvvmResourcesSuggestionProvider(DotvvmConfigurationProvider configurationProvider, IProjectSystemService projectSystemService)
        {
            this.configurationProvider = configurationProvider;
            this.projectSystemService = projectSystemService;
        }

        public async Task<IEnumerable<ISuggestedAction>> GetSuggestedActionsAsync(
            SuggestedActionContext suggestedActionContext)
        {
            // A null result means no matching resource, so at most one action is returned.
            var resourcesUsingSourceAssignment = await ReplaceWithAsync(suggestedActionContext.Element, suggestedActionContext.TextBuffer);
            if (resourcesUsingSourceAssignment != null)
            {
                return new[] { new ReplaceElementSuggestedAction(suggestedActionContext, resourcesUsingSourceAssignment) };
            }
            else
            {
                return new ReplaceElementSuggestedAction[0];
            }
        }

        public async Task<bool> HasSuggestedActionsAsync(SuggestedActionContext suggestedActionContext)
        {
            // Repeats the full configuration lookup and resource scan rather than reusing a
            // result, so it always agrees with GetSuggestedActionsAsync.
            return (await ReplaceWithAsync(suggestedActionContext.Element, suggestedActionContext.TextBuffer)) != null;
        }

        private async Task<DotvvmConfiguration> GetConfigurationAsync(ITextBuffer textBuffer)
        {
            // `await` binds tighter than `??`, so a null project from the service falls back to
            // ProjectInfo.Empty before the configuration is requested.
            var project = await projectSystemService.GetContainingFileProject(textBuffer)
                ?? ProjectInfo.Empty;
            return await configurationProvider.GetConfigurationAsync(project);
        }

        private async Task<string> ReplaceWithAsync(ElementNode element, ITextBuffer buffer)
        {
            var configuration = await GetConfigurationAsync(buffer);
            var bufferSnapshot = buffer.CurrentSnapshot;

            // The name must be exactly "script", a src attribute must exist, and the inner text
            // must be empty or whitespace. For example, `<script src="/a.js"></script>` qualifies,
            // while `<script src="/a.js">go()</script>` does not.
            if (element.QualifiedName == "script" && element.GetAttribute("src") != null
                && string.IsNullOrWhiteSpace(bufferSnapshot.GetText(element.InnerRange.ToSpan())))
            {
                var src = element.GetAttribute("src").Value;
                // Takes the first script resource, in enumeration order, that has any location
                // equal to src. With no match, FirstOrDefault yields a default pair whose Value is
                // null, which the next check catches.
                var resource = configuration.Resources.Resources
                    .FirstOrDefault(r => r.Value.Is<ScriptResource>() && r.Value.CastTo<ILinkResource>().GetLocations().Any(c => ResourceLocationMatches(c, src)));

                if (resource.Value == null)
                {
                    return null;
                }

                // For a resource registered as "jquery" with URL "/lib/jquery.js" and
                // `src="/lib/jquery.js"`, this yields `<dot:RequiredResource Name="jquery" />`.
                // The key is inserted as is.
                return $"<dot:RequiredResource Name=\"{resource.Key}\" />";
            }
            return null;
        }

        /// <summary>
        /// Plain ordinal string equality with no path normalization: "/x.js" and "~/x.js" do not
        /// match. Location types other than file and URL never match.
        /// </summary>
        private bool ResourceLocationMatches(IResourceLocation resourceLocation, string referencePath)
        {
            switch (resourceLocation)
            {
                case FileResourceLocation f:
                    return (referencePath == f.FilePath);
                case UrlResourceLocation u:
                    return (referencePath == u.Url);
                default:
                    return false;
            }
        }

        private class ReplaceElementSuggestedAction : BaseHtmlSuggestedAction
        {
            private readonly string suggestion;
            /// <summary>
            /// A fixed id shared by every instance. It serves as the telemetry id and is part of
            /// equality.
            /// </summary>
            private static readonly Guid actionId = new Guid("AF3CA9D2-A798-4ECE-B7A6-7DD057076DCF");


            public ReplaceElementSuggestedAction(SuggestedActionContext suggestedActionContext, string suggestion)
                : base(suggestedActionContext, "use dotvvm resources: " + suggestion, actionId)
            {
                this.suggestion = suggestion;
            }

            public override Task InvokeAsync(System.Threading.CancellationToken cancellationToken)
            {
                // Replaces the span from the element's start through its end, covering the start
                // tag, the empty content and the end tag, with the suggested markup.
                SuggestedActionContext.TextBuffer.Replace(Span.FromBounds(SuggestedActionContext.Element.Start, SuggestedActionContext.Element.End), suggestion);
                return Task.CompletedTask;
            }
        }
    }
}
