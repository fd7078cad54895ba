/*
 * Immutable snapshot of a parsed binding node's position, length, name and value, so bindings can
 * be compared and used as keys without keeping the parser node. Value is compared ordinally, Name
 * ignoring case, and position and length exactly.
 */
using System;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DothtmlBindingNodeDescriptor : IEquatable<DothtmlBindingNodeDescriptor>
    {
        public int Length { get; }

        public int StartPosition { get; }

        public string Value { get; }

        public string Name { get; }

        private DothtmlBindingNodeDescriptor(int start, int lenght, string name, string value)
        {
            StartPosition = start;
            Length = lenght;
            Name = name;
            Value = value;
        }

        /// <summary>
        /// The four values are copied when the snapshot is taken.
        /// </summary>
        public static DothtmlBindingNodeDescriptor Create(DothtmlBindingNode node)
        {
            return new DothtmlBindingNodeDescriptor(node.StartPosition, node.Length, node.Name, node.Value);
        }

        public bool Equals(DothtmlBindingNodeDescriptor other)
        {
            if (other == null)
            {
                return false;
            }

            return
                string.Equals(Value, other.Value, StringComparison.Ordinal) &&
                string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) &&
                Length == other.Length &&
                StartPosition == other.StartPosition;
        }

        /// <summary>
        /// Objects of any other type are never equal to a descriptor.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var binding = obj as DothtmlBindingNodeDescriptor;
            if (binding == null)
                return false;

            return Equals(binding);
        }

        public override int GetHashCode()
        {
            // The hash uses the same four fields and the same comparers as Equals, so names that
            // differ only in case hash alike and equal descriptors always share a hash.
            return ((StringComparer.Ordinal.GetHashCode(Value) * 29 + StringComparer.OrdinalIgnoreCase.GetHashCode(Name)) * 19 + StartPosition) * 41 + Length;
        }
    }
}
