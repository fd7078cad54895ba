/*
 * Describes a directive completion provider's completion kind, target directive name and directive
 * value type.
 */
namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    public interface IDirectiveCompletionProviderAttribute
    {
        DothtmlCompletionType CompletionType { get; }

        string DirectiveName { get; }

        string DirectiveValueType { get; }
    }
}
