/*
 * Marks a class as a directive completion provider and carries the completion type, directive name
 * and value type as MEF metadata. The two shorter constructors fill the directive name with '*'
 * and the value type with Generic. Only one such attribute is allowed per class.
 */
using System;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    [MetadataAttribute, AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class DirectiveCompletionProviderAttribute : ExportAttribute, IDirectiveCompletionProviderAttribute
    {
        /// <summary>
        /// The base ExportAttribute constructor is the parameterless one, so no contract type is
        /// named here; the providers shown add their own Export for IDothtmlCompletionProvider.
        /// </summary>
        public DirectiveCompletionProviderAttribute(DothtmlCompletionType completionType, string directiveName,
            string directiveValueType)
        {
            CompletionType = completionType;
            DirectiveName = directiveName;
            DirectiveValueType = directiveValueType;
        }

        public DirectiveCompletionProviderAttribute(DothtmlCompletionType completionType)
            : this(completionType, "*", "Generic")
        {
        }

        public DirectiveCompletionProviderAttribute(DothtmlCompletionType completionType,
            string directiveName)
            : this(completionType, directiveName, "Generic")
        {
        }

        public DothtmlCompletionType CompletionType { get; private set; }

        public string DirectiveName { get; private set; }

        public string DirectiveValueType { get; private set; }
    }
}
