/*
 * Holds what completion shows for one type declared in the workspace: its name, namespace and
 * assembly. Its flags let filters pick out markup controls, interfaces or structs.
 */
#nullable enable

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    public class DirectiveCompletionData
    {
        public string? Name { get; set; }

        public string? Assembly { get; set; }

        public string? Namespace { get; set; }

        /// <summary>
        /// Gets whether the type is inherited from DotvvmMarkupControl.
        /// </summary>
        public bool IsMarkupControl { get; set; }

        public bool IsResourceClass { get; set; }

        public bool IsInterface { get; set; }

        public bool IsStruct { get; set; }
    }
}
