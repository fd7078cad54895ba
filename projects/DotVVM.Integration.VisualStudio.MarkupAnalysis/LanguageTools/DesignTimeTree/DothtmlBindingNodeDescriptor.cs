/*
 * Captures a parsed binding node's start position, length, name and value, so that two bindings
 * can be compared by content rather than by node identity. Create copies the four values from a
 * DothtmlBindingNode, and equality and hashing then use only these copies.
 */
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    using System;
    using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;

    public class DothtmlBindingNodeDescriptor : IEquatable<DothtmlBindingNodeDescriptor>
    {
        public int Length { get; }

        public int StartPosition { get; }

        public string Value { get; }

        public string Name { get; }

        private DothtmlBindingNodeDescriptor(int start, int lenght, string name, string value)
        {
            this.StartPosition = start;
            this.Length = lenght;
            this.Name = name;
            this.Value = value;
        }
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

            // Value must match exactly, while Name matches whatever its letter case. Both
            // positions must also be identical, so the same binding text at another place in the
            // document is not equal.
            return
                string.Equals(this.Value, other.Value, StringComparison.Ordinal) &&
                string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase) &&
                this.Length == other.Length &&
                this.StartPosition == other.StartPosition;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var other = obj as DothtmlBindingNodeDescriptor;
            if (other == null)
            {
                return false;
            }

            return this.Equals(other);
        }

        public override int GetHashCode()
        {
            // Combines the same four fields with the same comparers as Equals, so names that
            // differ only in case give the same hash and equal descriptors always hash alike.
            return
                (((StringComparer.Ordinal.GetHashCode(this.Value) * 29) +
                  StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name)) * 19 +
                this.StartPosition) * 41 + this.Length;
        }
    }
}
