/*
 * Exception for code generation when expected syntax is missing from C# code.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating
{
    public class SyntaxNotFoundException : Exception
    {
        /// <summary>
        /// The message appends a fixed suffix, so "A class" yields "A class was not found in the C#
        /// code."
        /// </summary>
        public SyntaxNotFoundException(string expectedSyntaxDescription) : base($"{expectedSyntaxDescription} was not found in the C# code.")
        {

        }
    }
}
