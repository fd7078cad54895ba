/*
 * Keeps a fixed table of known dothtml directives, looked up by name without regard to case,
 * recording where each may appear and whether it may repeat. GetValidDirectives filters that table
 * down to the names that can still be offered for a page or control, given the directives already
 * in the markup. CheckDirective returns error messages for one parsed directive. Both rely on the
 * same two private checks, where a null isPage means the file kind is unknown and location is not
 * checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.Common;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    public static class CommonCompletionLogic
    {
        /// <summary>
        /// Keys compare without regard to case, so "ViewModel" finds the viewModel entry;
        /// ToDictionary throws if two entries share a name.
        /// </summary>
        private static IReadOnlyDictionary<string, DirectiveInfo> _directiveInfos = new[] {
                new DirectiveInfo("import",DirectiveInfo.AllowedLocation.Both, true),
                new DirectiveInfo("viewModel",DirectiveInfo.AllowedLocation.Both, false),
                new DirectiveInfo("wrapperTag",DirectiveInfo.AllowedLocation.Control, false),
                new DirectiveInfo("noWrapperTag",DirectiveInfo.AllowedLocation.Control, false),
                new DirectiveInfo("masterPage",DirectiveInfo.AllowedLocation.Page, false),
                new DirectiveInfo("baseType",DirectiveInfo.AllowedLocation.Control, false),
            }.ToDictionary(d => d.Name, StringComparer.OrdinalIgnoreCase);

        public static IReadOnlyList<string> GetValidDirectives(bool? isPage, ISet<string> directivesInMarkup)
        {
            // Example: for a control (isPage false) whose markup already has import and viewModel,
            // masterPage is dropped by location, viewModel is dropped because it cannot repeat,
            // and import stays.
            return _directiveInfos.Values.Where(di => IsDirectiveLocationValid(di, isPage) && 
                IsDirectiveMultiplicityValid(di, directivesInMarkup.Contains(di.Name, StringComparer.OrdinalIgnoreCase))
            ).Select(di => di.Name).ToList();
        }

        public static List<string> CheckDirective(DesignTimeDirective directive, bool? isPage, bool multipleOccurence)
        {
            // A null directive or node gives an empty name, which is not in the table, so it
            // yields no errors.
            var name = directive?.DirectiveNode?.Name ?? "";
            if (!_directiveInfos.ContainsKey(name)) return new List<string>();
            var directiveInfo = _directiveInfos[name];

            var errors = new List<string>();
            if (!IsDirectiveLocationValid(directiveInfo, isPage)) errors.Add($"This directive is not allowed in dothtml {(isPage ?? true ? "page" : "control")}.");
            if (!IsDirectiveMultiplicityValid(directiveInfo, multipleOccurence)) errors.Add($"There cannot be multiple {name} directives. See documentation.");
            return errors;
        }

        private static bool IsDirectiveLocationValid(DirectiveInfo info, bool? isPage)
        {
            // Entries marked Both pass everywhere; otherwise a page accepts only Page entries and
            // a control only Control entries.
            return info.Location == DirectiveInfo.AllowedLocation.Both || isPage == null ||
                   (isPage == true ? info.Location == DirectiveInfo.AllowedLocation.Page : info.Location == DirectiveInfo.AllowedLocation.Control);
        }

        private static bool IsDirectiveMultiplicityValid(DirectiveInfo info, bool multipleOccurence)
        {
            // Callers pass true when the name already occurs, or occurs more than once, in the
            // markup.
            return info.AllowMultiple || !multipleOccurence;
        }
    }

    /// <summary>
    /// One row of the directive table: a name, where it may appear, and whether repeats are
    /// allowed.
    /// </summary>
    public struct DirectiveInfo
    {
        public string Name { get; }
        public AllowedLocation Location { get; }
        public bool AllowMultiple { get; }

        public DirectiveInfo(string name, AllowedLocation location, bool multiple)
        {
            Name = name;
            Location = location;
            AllowMultiple = multiple;
        }
        public enum AllowedLocation
        {
            Both,
            Control,
            Page
        }
    }
}
