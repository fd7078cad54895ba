/*
 * Exception reporting that Roslyn's internal ErrorTypeSymbol type could not be found in the
 * Microsoft.CodeAnalysis.CSharp assembly, which DotVVM markup analysis needs to describe type
 * errors.
 */
using System;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using DotVVM.Framework.Hosting;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class ErrorTypeSymbolNotFoundException : Exception
    {
        /// <summary>
        /// Only a parameterless constructor exists, so the message is fixed and no inner exception
        /// can be attached.
        /// </summary>
        public ErrorTypeSymbolNotFoundException() : base($"Internal type ErrorTypeSymbol was not found in assembly: Microsoft.CodeAnalysis.CSharp. \n " +
            $"Perhaps it was moved or renamed. Check DesignTimeDescriptor to find out why. \n " +
            $"This is used to describe type errors and DotVVM markup analysis will not work.") { }
    }
}
