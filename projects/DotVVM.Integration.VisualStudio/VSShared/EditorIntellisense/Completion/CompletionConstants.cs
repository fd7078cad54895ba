/*
 * Holds the string literals used by dothtml completion: directive names, the special binding
 * context properties that begin with an underscore, and binding kind prefixes.
 */
namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.Completion
{
    internal class CompletionConstants
    {
        public const string ViewModelDirective = "viewModel";
        public const string MasterPageDirective = "masterPage";
        public const string BaseTypeDirective = "baseType";
        public const string ResourceTypeDirective = "resourceType";
        public const string ResourceNamespaceDirective = "resourceNamespace";
        public const string ImportNamespaceDirective = "import";
        public const string WrapperTagNameDirective = "wrapperTag";
        public const string NoWrapperTagNameDirective = "noWrapperTag";
        public const string ServiceInjectDirective = "service";
        public const string RootSpecialBindingProperty = "_root";
        public const string ParentSpecialBindingProperty = "_parent";
        public const string ThisSpecialBindingProperty = "_this";
        /// <summary>
        /// Each binding prefix includes the colon and one trailing space, so inserted text leaves
        /// room for the expression, and any text comparison against these prefixes must include
        /// that space.
        /// </summary>
        public const string ValueBinding = "value: ";
        public const string CommandBinding = "command: ";
        public const string ControlPropertyBinding = "controlProperty: ";
        public const string ControlCommandBinding = "controlCommand: ";
        public const string ResourceBinding = "resource: ";
        public const string StaticCommandBinding = "staticCommand: ";
    }
}
