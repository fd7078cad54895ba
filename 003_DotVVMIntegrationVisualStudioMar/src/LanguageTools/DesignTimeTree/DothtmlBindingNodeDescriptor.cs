/*
 * Keeps a fixed copy of a parsed binding node's start position, length, name and value, and
 * compares copies by those four values so the same binding at the same place counts as equal.
 * Instances come only from Create, which reads them from a DothtmlBindingNode. Equals and
 * GetHashCode use matching string rules: names ignore case, values do not.
 */
#nullable enable
using System;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Controls;
using DotVVM.Framework.Hosting;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DothtmlBindingNodeDescriptor : IEquatable<DothtmlBindingNodeDescriptor>
    {
        public int Length { get; }
        public int StartPosition { get; }
        public string Value { get; }
        public string Name { get; }

        /// <summary>
        /// Private, so Create is the only way to build an instance.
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
            // The ints are copied and the strings are immutable, so this descriptor keeps the
            // node's values as they were when Create was called.
            return new DothtmlBindingNodeDescriptor(node.StartPosition, node.Length, node.Name, node.Value);
        }
        
        
        public bool Equals(DothtmlBindingNodeDescriptor other)
        {
            if (other == null)
            {
                return false;
            }
            // Binding names compare case-insensitively (ordinal, ignoring case) and values compare
            // exactly, so names "Value" and "value" match but values "Name" and "name" do not.
            return String.Equals(Value, other.Value, StringComparison.Ordinal) &&
                String.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) &&
                Length == other.Length &&
                StartPosition == other.StartPosition;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            DothtmlBindingNodeDescriptor objCast = obj as DothtmlBindingNodeDescriptor;

            if (objCast == null)
            {
                return false;
            }

            return this.Equals(objCast);
        }

        public override int GetHashCode()
        {
            // Hashes with the same comparers as Equals so that equal descriptors hash alike;
            // unchecked lets the multiplications wrap on overflow instead of throwing.
            unchecked
            {
                return
                    ((StringComparer.Ordinal.GetHashCode(Value) * 29 +
                    StringComparer.OrdinalIgnoreCase.GetHashCode(Name)) * 19 +
                    StartPosition) * 41 +
                    Length;
            }
        }
    }
}
