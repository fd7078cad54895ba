/*
 * Export attribute that also acts as MEF metadata, so a class marked with it is exported and
 * carries a completion type, a directive name and a directive value type that can be read without
 * creating the class. Each class may carry it once.
 */
using System;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class DirectiveCompletionProviderAttribute : ExportAttribute, IDirectiveCompletionProviderAttribute
    {
        public DirectiveCompletionProviderAttribute(DothtmlCompletionType completionType, string directiveName, string directiveValueType)
        {
            CompletionType = completionType;
            DirectiveName = directiveName;
            DirectiveValueType = directiveValueType;
        }

        /// <summary>
        /// Uses "*" as the directive name and "Generic" as the value type.
        /// </summary>
        public DirectiveCompletionProviderAttribute(DothtmlCompletionType completionType)
            : this(completionType, "*", "Generic")
        {
        }

        /// <summary>
        /// Keeps the given directive name and sets the value type to "Generic".
        /// </summary>
        public DirectiveCompletionProviderAttribute(DothtmlCompletionType completionType, string directiveName)
            : this(completionType, directiveName, "Generic")
        {
        }

        public DothtmlCompletionType CompletionType { get; private set; }
        public string DirectiveName { get; private set; }
        public string DirectiveValueType { get; private set; }
    }
}
