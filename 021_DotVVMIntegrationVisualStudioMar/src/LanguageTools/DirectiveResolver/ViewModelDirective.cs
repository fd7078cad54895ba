/*
 * Splits a view-model directive value into a type name and an optional assembly name separated by
 * a comma. It also records where the type, the comma and the assembly sit in the markup. Equality
 * and the hash code use only the two names, never the ranges or the node.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using System;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DirectiveResolver
{
    public class ViewModelDirective
    {
        public DothtmlDirectiveNode DothtmlDirectiveNode { get; set; }
        public string AssemblyName { get; private set; }
        public string FullyQualifiedType { get; private set; }
        public TextRange AssemblyNameRange { get; private set; }
        public TextRange SeparatorRange { get; private set; }
        public TextRange FullyQualifiedTypeRange { get; private set; }

        /// <summary>
        /// Built from names alone, so the node is null and all three ranges keep their default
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
            var text = node.ValueNode.ValueToken.Text;
            var directiveValueStartPosition = node.ValueNode.ValueToken.StartPosition;

            if (text.Contains(Separator))
            {
                // Splits on every comma, but only the first two parts are used. "A.B, Asm, X"
                // gives type "A.B" and assembly "Asm".
                var strings = text.Split(Separator);
                // Only trailing spaces are trimmed from the type, so its range starts at the token
                // start and covers the trimmed length.
                FullyQualifiedType = strings[0].TrimEnd();
                AssemblyName = strings[1].Trim();

                var separatorIndex = text.IndexOf(Separator);

                // The search starts after the comma so the assembly name cannot match inside the
                // type name. For "App.VM , App", the separator is at 7 and the assembly is at 9,
                // giving ranges (start, 6), (start+7, 1) and (start+9, 3). An empty assembly name
                // is placed just after the comma with length 0.
                var assemblyIndex = string.IsNullOrEmpty(AssemblyName) ? 
                    separatorIndex + 1 : text.IndexOf(AssemblyName, separatorIndex + 1);

                FullyQualifiedTypeRange = new TextRange(node.ValueNode.ValueToken.StartPosition, FullyQualifiedType.Length);
                SeparatorRange = new TextRange(directiveValueStartPosition + separatorIndex, 1);
                AssemblyNameRange = new TextRange(directiveValueStartPosition + assemblyIndex, AssemblyName.Length);
            }
            else
            {
                FullyQualifiedType = text;
                FullyQualifiedTypeRange = new TextRange(node.ValueNode.ValueToken.StartPosition, node.ValueNode.ValueToken.Length);
                // Without a comma, the assembly and separator ranges are zero-length and sit at
                // the end of the type text.
                AssemblyNameRange = new TextRange(directiveValueStartPosition + FullyQualifiedType.Length, 0);
                SeparatorRange = new TextRange(directiveValueStartPosition + FullyQualifiedType.Length, 0);
            }
        }

        public static char Separator { get; private set; } = ',';

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) {
                return false;
            }

            var item = obj as ViewModelDirective;

            // Ordinal, case-sensitive comparison, where two null names count as equal.
            return string.Equals(AssemblyName, item.AssemblyName)
                && string.Equals(FullyQualifiedType, item.FullyQualifiedType);
        }

        public override int GetHashCode()
        {
            var hash = 1;
            // Null names hash as empty strings. The different multipliers make swapping type and
            // assembly change the hash, and the arithmetic wraps on overflow.
            hash = StringComparer.InvariantCulture.GetHashCode(AssemblyName ?? string.Empty) * 41 + hash;
            hash = StringComparer.InvariantCulture.GetHashCode(FullyQualifiedType ?? string.Empty) * 19 + hash;
            return hash;
        }
    }
}
