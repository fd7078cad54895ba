/*
 * An immutable value that identifies a design-time binding by the binding node's name, the value
 * text and the data context stack. Equals and GetHashCode are written to agree, so equal
 * descriptors always hash alike.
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
            // A missing BindingNode does not fail here; it becomes an empty name.
            if (designTimeBinding == null) { throw new ArgumentNullException("designTimeBinding"); }

            return new DesignTimeBindingDescriptor(
                designTimeBinding.BindingNode?.Name ?? "",
                designTimeBinding.Value,
                designTimeBinding.DataContextTypeStack.CastTo<DesignTimeDataContextStack>());
        }

        public bool Equals(DesignTimeBindingDescriptor other)
        {
                       // Names compare case-insensitively and values exactly, so "Text" matches
                       // "text", but a value "Name" does not match "name"; stacks compare with
                       // their own Equals, and two null stacks are equal.
                       const StringComparison stringComparisonOfNames = StringComparison.InvariantCultureIgnoreCase;
            const StringComparison stringComparisonOfValues = StringComparison.Ordinal;
            return
                string.Equals(Name, other.Name, stringComparisonOfNames) &&
                string.Equals(Value, other.Value, stringComparisonOfValues) &&
                (DataContextStack?.Equals(other.DataContextStack) ?? other.DataContextStack == null);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }

            return obj is DesignTimeBindingDescriptor && Equals((DesignTimeBindingDescriptor)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The name is hashed with the same case-insensitive comparer Equals uses, so
                // "Text" and "text" hash alike; each step multiplies by 397 before XOR, and
                // unchecked lets the product wrap on overflow instead of throwing.
                var hashCode = (Name != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name) : 0);
                hashCode = (hashCode * 397) ^ (Value?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (DataContextStack?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }
}
