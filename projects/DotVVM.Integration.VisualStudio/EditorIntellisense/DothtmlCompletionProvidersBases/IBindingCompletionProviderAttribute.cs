/*
 * Describes where a binding completion provider applies: its completion kind, its binding names,
 * and element and attribute names with their prefixes.
 */
namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    public interface IBindingCompletionProviderAttribute
    {
        DothtmlCompletionType CompletionType { get; }

        string[] BindingNames { get; }

        string ElementName { get; }

        string ElementPrefix { get; }

        string AttributeName { get; }

        string AttributePrefix { get;}
    }
}
