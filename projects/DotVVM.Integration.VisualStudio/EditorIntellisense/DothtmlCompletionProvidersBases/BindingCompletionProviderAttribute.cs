/*
 * Marks a class as a MEF export of IAsyncDothtmlCompletionProvider and attaches metadata naming
 * the completion type, binding names, element prefix and name, and attribute prefix and name it
 * applies to. Every shorter constructor chains to the six-argument one and passes "*" for each
 * prefix or name it does not take, so the constructors always set all four strings themselves.
 */
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    public class BindingCompletionProviderAttribute : ExportAttribute, IBindingCompletionProviderAttribute
    {
        /// <summary>
        /// Exports under the IAsyncDothtmlCompletionProvider contract and stores the arguments
        /// unchanged, so a null passed here stays null.
        /// </summary>
        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType, string[] bindingNames, string elementPrefix, string elementName, string attributePrefix, string attributeName)
            : base(typeof(IAsyncDothtmlCompletionProvider))
        {
            this.CompletionType = completionType;
            BindingNames = bindingNames;
            this.ElementName = elementName;
            this.AttributeName = attributeName;
            this.ElementPrefix = elementPrefix;
            this.AttributePrefix = attributePrefix;
        }

        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType, string[] bindingNames, string elementPrefix, string elementName, string attributeName)
            : this (completionType, bindingNames, elementPrefix, elementName, "*", attributeName)
        {
        }

        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType, string[] bindingNames, string elementName, string attributeName)
            : this(completionType, bindingNames, "*", elementName, "*", attributeName)
        {
        }

        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType, string[] bindingNames, string elementName)
            : this(completionType, bindingNames, "*", elementName, "*", "*")
        {
        }

        /// <summary>
        /// Because bindingNames is params, callers can list names directly, e.g. (type, "value",
        /// "command"); a call with only the type resolves to the one-argument constructor below,
        /// not to this one.
        /// </summary>
        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType, params string[] bindingNames)
            : this(completionType, bindingNames, "*", "*", "*", "*")
        {
        }

        /// <summary>
        /// Supplies an empty array rather than null, so BindingNames can be enumerated without a
        /// null check.
        /// </summary>
        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType)
            : this(completionType, new string[] {  }, "*", "*", "*", "*")
        {
        }

        public DothtmlCompletionType CompletionType { get; private set; }

        public string[] BindingNames { get; private set; }

        public string ElementName { get; private set; }

        public string ElementPrefix { get; private set; }

        public string AttributeName { get; private set; }

        public string AttributePrefix { get; private set; }
    }
}
