/*
 * Summarizes a design-time binding as a value-type key made of its name, its value text and its
 * data-context stack. Create builds it from a DesignTimeBinding. Equality compares names
 * case-insensitively under the invariant culture, values ordinally and stacks through their own
 * Equals. The hash code combines the same three parts.
 */
using System;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using JetBrains.Annotations;
using Newtonsoft.Json;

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
            if(designTimeBinding == null)
                throw new ArgumentNullException(nameof(designTimeBinding));

            // A binding without a BindingNode gets an empty name rather than null.
            return new DesignTimeBindingDescriptor(
                name: designTimeBinding.BindingNode?.Name ?? "",
                value: designTimeBinding.Value,
                dataContextStack: designTimeBinding.DataContextTypeStack.CastTo<DesignTimeDataContextStack>()
            );
        }

        public bool Equals(DesignTimeBindingDescriptor other)
        {
            return string.Equals(Name, other.Name, StringComparison.InvariantCultureIgnoreCase) &&
                   string.Equals(Value, other.Value, StringComparison.Ordinal) &&
                   (DataContextStack?.Equals(other.DataContextStack) ?? other.DataContextStack == null);
        }

        public override bool Equals(object obj)
        {
            if(obj is null) return false;
            return obj is DesignTimeBindingDescriptor && Equals((DesignTimeBindingDescriptor)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The name is hashed with the same case-insensitive comparer Equals uses, so
                // "Text" and "text" hash alike. Unchecked lets the multiply-and-xor steps wrap on
                // overflow instead of throwing.
                var hashCode = (Name != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name) : 0);
                hashCode = (hashCode * 397) ^ (Value?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (DataContextStack?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }
}
