/*
 * A value type that identifies a binding at design time by its name, expression text and
 * data-context stack, so that two equal bindings compare and hash as one key.
 */
using System;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public struct DesignTimeBindingDescriptor : IEquatable<DesignTimeBindingDescriptor>
    {
        public string Name { get; }
        public string Value { get; }
        public DesignTimeDataContextStack DataContextStack { get; }

        private DesignTimeBindingDescriptor(string name, string value, DesignTimeDataContextStack dataContextStack)
        {
            Name = name;
            Value = value;
            DataContextStack = dataContextStack;
        }

        public static DesignTimeBindingDescriptor Create(DesignTimeBinding designTimeBinding)
        {
            if (designTimeBinding == null) throw new ArgumentNullException(nameof(designTimeBinding));
            // A binding without a binding node gets an empty name, and a null binding is rejected.
            return new DesignTimeBindingDescriptor(designTimeBinding.BindingNode?.Name ?? "",
                designTimeBinding.Value, designTimeBinding.DataContextTypeStack.CastTo<DesignTimeDataContextStack>());
        }

        public bool Equals(DesignTimeBindingDescriptor other)
        {
            // Names compare case-insensitively, values ordinally, and stacks by their own Equals,
            // with two null stacks counting as equal.
            return string.Equals(Name, other.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(Value, other.Value, StringComparison.Ordinal) && (DataContextStack?.Equals(other.DataContextStack) ?? other.DataContextStack == null);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is DesignTimeBindingDescriptor && Equals((DesignTimeBindingDescriptor)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The name is hashed with the same case-insensitive comparer that Equals uses, so
                // "Text" and "text" hash alike as they must. The factor 397 mixes the fields, and
                // unchecked lets the product overflow.
                var hashCode = (Name != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name) : 0);
                hashCode = (hashCode * 397) ^ (Value != null ? Value.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DataContextStack != null ? DataContextStack.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
