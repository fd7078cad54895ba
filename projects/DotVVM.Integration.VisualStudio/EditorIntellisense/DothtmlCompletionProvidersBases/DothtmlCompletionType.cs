/*
 * Lists completion kinds: attribute, binding and directive parts, element names, literal text, or
 * none.
 */
namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    public enum DothtmlCompletionType
    {
        None,
        AttributeName,
        AttributeVaue,
        BindingName,
        BindingValue,
        DirectiveStart,
        DirectiveName,
        DirectiveValue,
        ElementName,
        LiteralText,
    }
}
