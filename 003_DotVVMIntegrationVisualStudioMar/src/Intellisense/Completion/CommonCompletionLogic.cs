/*
 * Decides which DotVVM directives may be offered or accepted in a dothtml file, using one fixed
 * table of directive descriptions. Each entry records a name, whether it belongs in a page, a
 * markup control or both, and whether it may repeat. GetValidDirectives filters that table for
 * completion lists by file kind, by the names already in the markup and by the DotVVM version.
 * CheckDirective tests one parsed directive against the same location and multiplicity rules and
 * returns error messages. Both use the same private location and multiplicity checks, so a rule
 * change there affects completion and validation alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

#nullable enable
#pragma warning disable CS8632

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    public static class CommonCompletionLogic
    {
        /// <summary>
        /// Keyed case-insensitively, so "ViewModel" and "viewmodel" find the same entry. A
        /// duplicate name in the array would make ToDictionary throw when the class is first used.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, DirectiveInfo> _directiveInfos =
            new[] {
                 new DirectiveInfo("import",            DirectiveInfo.AllowedLocation.Both,    multiple: true),
                 new DirectiveInfo("viewModel",         DirectiveInfo.AllowedLocation.Both,    multiple: false),
                 new DirectiveInfo("wrapperTag",        DirectiveInfo.AllowedLocation.Control, multiple: false),
                 new DirectiveInfo("noWrapperTag",      DirectiveInfo.AllowedLocation.Control, multiple: false),
                 new DirectiveInfo("masterPage",        DirectiveInfo.AllowedLocation.Page,    multiple: false),
                 new DirectiveInfo("baseType",          DirectiveInfo.AllowedLocation.Control, multiple: false),
                 new DirectiveInfo("service",           DirectiveInfo.AllowedLocation.Both,    multiple: true),
                 new DirectiveInfo("js",                DirectiveInfo.AllowedLocation.Both,    multiple: true),
                 new DirectiveInfo("resourceNamespace", DirectiveInfo.AllowedLocation.Both,    multiple: true)
            }.ToDictionary(di => di.Name, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A directive is kept only when all three checks pass. Example: isPage true, markup
        /// already containing viewModel and version 2.0.0 leave import, masterPage and service.
        /// viewModel is single-use and already present, the control-only entries are out, js needs
        /// 3.0, and resourceNamespace is dropped from 2.0 on.
        /// </summary>
        public static IReadOnlyList<string> GetValidDirectives(bool? isPage, ISet<string> directivesInMarkup, Version dotvvmVersion) =>
            _directiveInfos.Values
                .Where(
                    di => IsDirectiveLocationValid(di, isPage) &&
                          IsDirectiveMultiplicityValid(di, directivesInMarkup.Contains(di.Name, StringComparer.OrdinalIgnoreCase)) &&
                          IsDirectiveSupported(di, dotvvmVersion))
                .Select(di => di.Name)
                .ToList();

        /// <summary>
        /// Before 2.0, service is dropped. Before 3.0, js is dropped.
        /// From 2.0 on, resourceNamespace and resourceType are dropped.
        /// </summary>
        private static bool IsDirectiveSupported(DirectiveInfo directiveInfo, Version dotvvmVersion)
        {
            // Only directives supported by the current dotvvm version
            var dotvvmVersion2 = new Version(major: 2, minor: 0, build: 0);
            // Version comparison also counts unset parts: a version built as 2.0 has Build -1, so
            // it is less than 2.0.0 here and is treated as pre-2.0.
            var dotvvmVersion3 = new Version(major: 3, minor: 0, build: 0);

            if (dotvvmVersion < dotvvmVersion2)
            {
                if (directiveInfo.Name == "service")
                {
                    return false;
                }
            }
            if (dotvvmVersion < dotvvmVersion3)
            {
                if (directiveInfo.Name == "js")
                {
                    return false;
                }
            }

            if (dotvvmVersion >= dotvvmVersion2)
            {
                if (directiveInfo.Name == "resourceNamespace")
                {
                    return false;
                }
                if (directiveInfo.Name == "resourceType")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// multipleOccurence is the caller's statement that this directive name occurs more than
        /// once; the method does not count occurrences itself. A null, nameless or unknown
        /// directive yields an empty list, meaning no errors.
        /// </summary>
        public static List<string> CheckDirective(DesignTimeDirective? directive, bool? isPage, bool multipleOccurence)
        {
            var directiveName = directive?.DirectiveNode?.Name ?? "";

            if (!_directiveInfos.ContainsKey(directiveName))
            {
                return new List<string>();
            }

            var directiveInfo = _directiveInfos[directiveName];
            var errors = new List<string>();

            if (!IsDirectiveLocationValid(directiveInfo, isPage))
            {
                errors.Add("This directive is not allowed in dothtml " + (isPage ?? true ? "page" : "control") + ".");
            }
            if (!IsDirectiveMultiplicityValid(directiveInfo, multipleOccurence))
            {
                errors.Add($"There cannot be multiple {directiveName} directives. See documentation.");
            }

            return errors;
        }

        private static bool IsDirectiveLocationValid(DirectiveInfo info, bool? isPage)
        {
            // no specific location or a page/control has unknown page-ness
            // we have no more data on the hand we have to consider those OK
            if (info.Location == DirectiveInfo.AllowedLocation.Both || isPage is null)
            {
                return true;
            }
            // Example: masterPage (Page only) in a control, with isPage false, fails. baseType
            // (Control only) in the same file passes.
            return isPage.Value ? info.Location == DirectiveInfo.AllowedLocation.Page : info.Location == DirectiveInfo.AllowedLocation.Control;
        }

        /// <summary>
        /// A directive that allows repeats is always valid. A single-use one is valid only while it
        /// does not occur more than once.
        /// </summary>
        private static bool IsDirectiveMultiplicityValid(DirectiveInfo info, bool multipleOccurence) =>
            info.AllowMultiple || !multipleOccurence;
    }

    /// <summary>
    /// Immutable description of one directive kind: its name, where it may appear and whether it
    /// may repeat.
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
