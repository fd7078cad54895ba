/*
 * Decides which DotVVM markup directives completion may offer and which errors apply to a
 * directive already written. A static table maps each known directive name, ignoring case, to
 * where it may appear (page, control or both) and whether it may repeat. GetValidDirectives
 * filters that table by location, by whether a non-repeatable directive is already in the markup,
 * and by the DotVVM version. CheckDirective runs the same location and multiplicity checks on one
 * parsed directive and turns each failure into a message. A null page flag means the file kind is
 * unknown, so location then rejects nothing.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using System;
using System.Collections.Generic;
using System.Linq;
using Version = System.Version;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    public static class CommonCompletionLogic
    {
        /// <summary>
        /// Returns the names of the table entries that pass all three filters. For example, on a
        /// control whose markup already holds viewModel, viewModel and masterPage are left out,
        /// while import is still offered because it may repeat.
        /// </summary>
        public static IReadOnlyList<string> GetValidDirectives(
            bool? isPage,
            ISet<string> directivesInMarkup,
            Version dotvvmVersion
        )
        {
            var directiveNames = _directiveInfos.Values
                // filter invalid locations
                .Where(di => IsDirectiveLocationValid(di, isPage)
                            // filter invalid multiplicity
                            && IsDirectiveMultiplicityValid(di, directivesInMarkup.Contains(di.Name, StringComparer.OrdinalIgnoreCase))
                            // filter unsupported directives
                            && IsDirectiveSupported(di, dotvvmVersion))
                .Select(di => di.Name)
                .ToList();

            return directiveNames;
        }

        /// <summary>
        /// Version thresholds are cumulative, so each threshold below 4.1 hides its directive for
        /// all older versions. For example, 2.5 hides js and property but still offers service.
        /// </summary>
        private static bool IsDirectiveSupported(DirectiveInfo directiveInfo, Version dotvvmVersion)
        {
            // we check only for properties that we cannot check generically
            var dvv2 = new Version(2, 0, 0);
            var dvv3 = new Version(3, 0, 0);
            var dvv41 = new Version(4, 1, 0);

            if (dotvvmVersion < dvv2)
            {
                if (directiveInfo.Name == "service")
                    return false;
            }
            if (dotvvmVersion < dvv3)
            {
                if (directiveInfo.Name == "js")
                    return false;
            }
            if (dotvvmVersion < dvv41)
            {
                if (directiveInfo.Name == "property")
                    return false;
            }

            // From 2.0 onward the resource directives are hidden, so resourceNamespace is offered
            // only below 2.0, the reverse of the checks above.
            if (dotvvmVersion >= dvv2)
            {
                if (directiveInfo.Name == "resourceNamespace")
                    return false;
                if (directiveInfo.Name == "resourceType")
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty list when the directive passes or is unknown; each failed check adds
        /// one message.
        /// </summary>
        public static List<string> CheckDirective(DesignTimeDirective directive, bool? isPage, bool multipleOccurence)
        {
            // A null directive or node falls back to the empty name, which is not in the table and
            // so yields no errors.
            var name = directive?.DirectiveNode?.Name ?? "";
            if (!_directiveInfos.ContainsKey(name))
            {
                // Unknown directive. Nothing to check.
                return new List<string>();
            }

            var info = _directiveInfos[name];

            var errorDescriptions = new List<string>();

            if (!IsDirectiveLocationValid(info, isPage))
            {
                errorDescriptions.Add(
                    $"This directive is not allowed in dothtml {(isPage ?? true ? "page" : "control")}.");
            }

            if (!IsDirectiveMultiplicityValid(info, multipleOccurence))
            {
                errorDescriptions.Add($"There cannot be multiple {name} directives. See documentation.");
            }

            return errorDescriptions;
        }

        /// <summary>
        /// Returns true when isPage is null or the directive allows both locations; otherwise the
        /// location must match the file kind, e.g. masterPage fails on a control (isPage false).
        /// </summary>
        private static bool IsDirectiveLocationValid(DirectiveInfo info, bool? isPage)
            => (isPage is bool isPg && info.Location != DirectiveInfo.AllowedLocation.Both)
                ? (!isPg && info.Location == DirectiveInfo.AllowedLocation.Control || isPg && info.Location == DirectiveInfo.AllowedLocation.Page)
                : true;

        /// <summary>
        /// Fails only for a directive that may not repeat and occurs more than once.
        /// </summary>
        private static bool IsDirectiveMultiplicityValid(DirectiveInfo info, bool multipleOccurence)
            => info.AllowMultiple || !multipleOccurence;


        /// <summary>
        /// Keys compare ignoring case, so lookups of "ViewModel" and "viewmodel" both find
        /// viewModel; two entries that differ only by case would make ToDictionary throw when the
        /// class is first used.
        /// </summary>
        private static IReadOnlyDictionary<string, DirectiveInfo> _directiveInfos = new DirectiveInfo[] {
            new DirectiveInfo("import", DirectiveInfo.AllowedLocation.Both, true),
            new DirectiveInfo("viewModel",  DirectiveInfo.AllowedLocation.Both, false),
            new DirectiveInfo("wrapperTag", DirectiveInfo.AllowedLocation.Control, false),
            new DirectiveInfo("noWrapperTag", DirectiveInfo.AllowedLocation.Control, false),
            new DirectiveInfo("masterPage", DirectiveInfo.AllowedLocation.Page, false),
            new DirectiveInfo("baseType", DirectiveInfo.AllowedLocation.Control, false),
            new DirectiveInfo("service", DirectiveInfo.AllowedLocation.Both, true),
            new DirectiveInfo("js", DirectiveInfo.AllowedLocation.Both, true),
            new DirectiveInfo("resourceNamespace", DirectiveInfo.AllowedLocation.Both, true),
            new DirectiveInfo("property", DirectiveInfo.AllowedLocation.Control, true)
        }.ToDictionary(di => di.Name, StringComparer.OrdinalIgnoreCase);

    }

    /// <summary>
    /// Values are set only by the constructor and cannot change afterwards.
    /// </summary>
    public struct DirectiveInfo
    {
        public enum AllowedLocation { Both, Control, Page }

        public string Name { get; }
        public AllowedLocation Location { get; }
        public bool AllowMultiple { get; }

        public DirectiveInfo(string name, AllowedLocation location, bool multiple)
        {
            Name = name;
            Location = location;
            AllowMultiple = multiple;
        }
    }

    /// <summary>
    /// Settable properties with no validation: each flag starts false and each string starts null
    /// until set.
    /// </summary>
    public class DirectiveCompletionData
    {
        public string Name { get; set; }
        public string Assembly { get; set; }
        public string Namespace { get; set; }
        public bool IsMarkupControl { get; set; }
        public bool IsResourceClass { get; set; }
        public bool IsInterface { get; set; }
        public bool IsStruct { get; set; }
        public bool IsImported { get; set; }
    }
}
