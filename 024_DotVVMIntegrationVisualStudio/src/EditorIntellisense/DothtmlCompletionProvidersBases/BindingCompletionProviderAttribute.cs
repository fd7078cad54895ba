/*
 * Describes which binding completions a provider handles, as MEF export metadata under the
 * IDothtmlCompletionProvider contract. The main constructor sets the completion type, the binding
 * names, and the element and attribute names with their prefixes. The shorter overloads chain to
 * it and put '*' in each part they do not take.
 */
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    [MetadataAttribute]
    public class
        BindingCompletionProviderAttribute : ExportAttribute, IBindingCompletionProviderAttribute
    {
        /// <summary>
        /// Arguments are stored as given, with no null checks.
        /// </summary>
        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType, string[] bindingNames,
            string elementPrefix, string elementName,
            string attributePrefix, string attributeName)
            : base(typeof(IDothtmlCompletionProvider))
        {
            CompletionType = completionType;
            BindingNames = bindingNames;
            ElementName = elementName;
            AttributeName = attributeName;
            ElementPrefix = elementPrefix;
            AttributePrefix = attributePrefix;
        }

        /// <summary>
        /// Takes the element prefix but no attribute prefix, which becomes '*'.
        /// </summary>
        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType,
            string[] bindingNames, string elementPrefix, string elementName, string attributeName)
            : this(completionType, bindingNames, elementPrefix, elementName, "*", attributeName)
        {
        }

        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType, string[] bindingNames,
            string elementName, string attributeName)
            : this(completionType, bindingNames, "*", elementName, "*", attributeName)
        {
        }

        /// <summary>
        /// For example, (BindingValue, names, "Button") gives element prefix '*', element name
        /// Button, and '*' for both attribute parts.
        /// </summary>
        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType, string[] bindingNames,
            string elementName)
            : this(completionType, bindingNames, "*", elementName, "*", "*")
        {
        }

        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType, string[] bindingNames)
            : this(completionType, bindingNames, "*", "*", "*", "*")
        {
        }

        /// <summary>
        /// Binding names become an empty array rather than '*', while all four name parts become
        /// '*'.
        /// </summary>
        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType)
            : this(completionType, new string[] { }, "*", "*", "*", "*")
        {
        }

        /// <summary>
        /// Setters are private, so the metadata is fixed once the constructor returns.
        /// </summary>
        public DothtmlCompletionType CompletionType { get; private set; }

        public string[] BindingNames { get; private set; }

        public string ElementName { get; private set; }

        public string ElementPrefix { get; private set; }

        public string AttributeName { get; private set; }

        public string AttributePrefix { get; private set; }
    }
}
