/*
 * Lists the dothtml completion kinds and the two metadata shapes that describe a binding or
 * directive completion provider by element, attribute, binding or directive name.
 */
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using System.Composition;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    public enum DothtmlCompletionType
    {
        /// <summary>
        /// Zero, so an unset value of this enum reads as None.
        /// </summary>
        None = 0,
        AttributeName = 1,
        AttributeVaue = 2,
        BindingName = 3,
        BindingValue = 4,
        DirectiveStart = 5,
        DirectiveName = 6,
        DirectiveValue = 7,
        ElementName = 8,
        LiteralText = 9
    }

    public interface IBindingCompletionProviderAttribute
    {
        DothtmlCompletionType CompletionType { get; }

        string[] BindingNames { get; }

        string ElementName { get; }

        string ElementPrefix { get; }

        string AttributeName { get; }

        string AttributePrefix { get; }
    }

    public interface IDirectiveCompletionProviderAttribute
    {
        DothtmlCompletionType CompletionType { get; }

        string DirectiveName { get; }

        string DirectiveValueType { get; }
    }
}
