/*
 * Copies a DotHTML binding node's start position, length, name and value into a small value object
 * that can be compared without keeping the parser node. Two descriptors are equal when their
 * values match ordinally, their names match ignoring case and their positions and lengths are
 * equal. GetHashCode hashes the same fields with matching comparers, so equal descriptors hash
 * alike and the type works as a dictionary or set key.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DothtmlBindingNodeDescriptor : IEquatable<DothtmlBindingNodeDescriptor>
    {
        public int Length { get; }
        public int StartPosition { get; }
        public string Value { get; }
        public string Name { get; }

        /// <summary>
        /// Private, so instances come only from Create, which reads each field from a parsed node.
        /// </summary>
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

        #region IEquatable
        public bool Equals(DothtmlBindingNodeDescriptor other)
        {
            if (other == null) return false;

            return string.Equals(this.Value, other.Value, StringComparison.Ordinal)
                && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase)
                && this.Length == other.Length
                && this.StartPosition == other.StartPosition;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            var other = obj as DothtmlBindingNodeDescriptor;
            if (other == null) return false;

            return this.Equals(other);
        }

        public override int GetHashCode()
        {
            // Name is hashed with OrdinalIgnoreCase because Equals treats names that differ only
            // in case as equal; hashing it case-sensitively would split equal keys.
            return ((StringComparer.Ordinal.GetHashCode(this.Value) * 29
                + StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name)) * 19
                + this.StartPosition) * 41
                + this.Length;
        }
        #endregion
    }
}
