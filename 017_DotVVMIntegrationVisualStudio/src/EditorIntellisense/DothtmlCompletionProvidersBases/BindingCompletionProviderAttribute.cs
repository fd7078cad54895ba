/*
 * Marks a class as an IAsyncDothtmlCompletionProvider export and attaches MEF metadata: the
 * completion type plus the binding names, element and attribute prefixes, and element and
 * attribute names it applies to. Each shorter constructor chains to the six-argument one and fills
 * every argument it omits with "*".
 */
using System;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    /// <summary>
    /// MetadataAttribute makes MEF publish the public properties below as export metadata, which
    /// can be read through IBindingCompletionProviderAttribute.
    /// </summary>
    [MetadataAttribute]
    public class BindingCompletionProviderAttribute : ExportAttribute, IBindingCompletionProviderAttribute
    {
        /// <summary>
        /// Both parameter pairs take the prefix before the name. The assignments below follow a
        /// different order, but each parameter still goes to its matching property.
        /// </summary>
        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType, string[] bindingNames, string elementPrefix, string elementName, string attributePrefix, string attributeName)
            : base(typeof(IAsyncDothtmlCompletionProvider))
        {
            CompletionType = completionType;
            BindingNames = bindingNames;
            ElementName = elementName;
            AttributeName = attributeName;
            ElementPrefix = elementPrefix;
            AttributePrefix = attributePrefix;
        }

        /// <summary>
        /// Omits only the attribute prefix, which becomes "*".
        /// </summary>
        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType, string[] bindingNames, string elementPrefix, string elementName, string attributeName)
            : this(completionType, bindingNames, elementPrefix, elementName, "*", attributeName)
        {
        }

        /// <summary>
        /// Both the element prefix and the attribute prefix become "*".
        /// </summary>
        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType, string[] bindingNames, string elementName, string attributeName)
            : this(completionType, bindingNames, "*", elementName, "*", attributeName)
        {
        }

        /// <summary>
        /// Only the element name is given; both prefixes and the attribute name become "*".
        /// </summary>
        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType, string[] bindingNames, string elementName)
            : this(completionType, bindingNames, "*", elementName, "*", "*")
        {
        }

        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType, string[] bindingNames)
            : this(completionType, bindingNames, "*", "*", "*", "*")
        {
        }

        /// <summary>
        /// MainBindingNameCompletionProvider uses this form: no binding names, and every element
        /// and attribute field set to "*".
        /// </summary>
        public BindingCompletionProviderAttribute(DothtmlCompletionType completionType)
            : this(completionType, Array.Empty<string>(), "*", "*", "*", "*")
        {
        }

        public DothtmlCompletionType CompletionType { get; private set; }

        /// <summary>
        /// An empty array rather than null when the shortest constructor is used.
        /// </summary>
        public string[] BindingNames { get; private set; }

        public string ElementName { get; private set; }

        public string ElementPrefix { get; private set; }

        public string AttributeName { get; private set; }

        public string AttributePrefix { get; private set; }
    }
}
