/*
 * Splits a view-model directive value at its first comma into a type name and an optional assembly
 * name, and records the source range of each part and of the comma. Instances compare equal by
 * those two names alone, whatever node or ranges they carry.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using System;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DirectiveResolver
{
    public class ViewModelDirective
    {
        /// <summary>
        /// Static and shared by every instance; only this class can change it.
        /// </summary>
        public static char Separator { get; private set; } = ',';
        public DothtmlDirectiveNode DothtmlDirectiveNode { get; set; }
        public string AssemblyName { get; private set; }
        public string FullyQualifiedType { get; private set; }
        public TextRange AssemblyNameRange { get; private set; }
        public TextRange SeparatorRange { get; private set; }
        public TextRange FullyQualifiedTypeRange { get; private set; }

        /// <summary>
        /// Builds a directive from names alone: the node and all three ranges keep their default
        /// values.
        /// </summary>
        public ViewModelDirective(string fullyQualifiedType, string assembly)
        {
            FullyQualifiedType = fullyQualifiedType;
            AssemblyName = assembly;
        }

        public ViewModelDirective(DothtmlDirectiveNode node)
        {
            DothtmlDirectiveNode = node;
            // Token positions are document offsets, so every offset found inside the value is
            // shifted by the value's start.
            var nodeValue = node.ValueNode.ValueToken.Text;
            var nodeValueStart = node.ValueNode.ValueToken.StartPosition;
            if (nodeValue.Contains(Separator))
            {
                // Parts after the second comma are ignored. For example, "A.B , Asm" at start 100
                // gives type "A.B" with range (100,3), separator index 4 with range (104,1), and
                // assembly "Asm" found from index 5 at 6, giving range (106,3).
                var dirParts = nodeValue.Split(Separator);
                // Only trailing whitespace is trimmed, so the type range can begin at the token
                // start.
                FullyQualifiedType = dirParts[0].TrimEnd();
                AssemblyName = dirParts[1].Trim();

                var separatorPosition = nodeValue.IndexOf(Separator);
                // An empty assembly name gets a zero-length range placed just after the comma.
                var assemblyPosition = string.IsNullOrEmpty(AssemblyName) ? separatorPosition + 1 : nodeValue.IndexOf(AssemblyName, separatorPosition + 1);

                FullyQualifiedTypeRange = new TextRange(node.ValueNode.ValueToken.StartPosition, FullyQualifiedType.Length);
                SeparatorRange = new TextRange(nodeValueStart + separatorPosition, 1);
                AssemblyNameRange = new TextRange(nodeValueStart + assemblyPosition, AssemblyName.Length);
            }
            else
            {
                // Without a comma, AssemblyName stays null and the assembly and separator ranges
                // are zero-length at the end of the value.
                FullyQualifiedType = nodeValue;
                FullyQualifiedTypeRange = new TextRange(node.ValueNode.ValueToken.StartPosition, node.ValueNode.ValueToken.Length);
                AssemblyNameRange = new TextRange(nodeValueStart + FullyQualifiedType.Length, 0);
                SeparatorRange = new TextRange(nodeValueStart + FullyQualifiedType.Length, 0);
            }
        }

        /// <summary>
        /// Names are compared ordinally and the runtime types must match exactly; the node and
        /// ranges are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = obj as ViewModelDirective;
            return string.Equals(AssemblyName, other.AssemblyName) && string.Equals(FullyQualifiedType, other.FullyQualifiedType);
        }

        public override int GetHashCode()
        {
            var hash = 1;
            // Null names hash as empty strings, so a missing assembly and an empty one give the
            // same hash.
            hash = StringComparer.InvariantCulture.GetHashCode(AssemblyName ?? string.Empty) * 41 + hash;
            hash = StringComparer.InvariantCulture.GetHashCode(FullyQualifiedType ?? string.Empty) * 19 + hash;
            return hash;
        }
    }
}
