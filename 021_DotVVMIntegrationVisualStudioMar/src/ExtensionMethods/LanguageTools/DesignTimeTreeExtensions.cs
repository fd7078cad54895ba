/*
 * Extension helpers over the design-time control tree: they check whether a root's metadata type
 * is DotvvmView, turn a data-context stack into its chain of types, and read a plain value or a
 * binding from a control's HTML attribute. The stack walk follows Parent links, and Count reuses
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    public static class DesignTimeTreeExtensions
    {
        // without 'View' suffix for easier transition to foo.dotview? view file extension
        public static bool? IsFilePage(this DesignTimeTreeRoot dttr) => dttr?.Metadata?.Type?.FullName?.Equals(typeof(Framework.Controls.Infrastructure.DotvvmView).ToString());

        /// <summary>
        /// Yields the given context's type first, then each parent's, and stops when Parent is
        /// null; a null stack yields nothing.
        /// </summary>
        public static IEnumerable<Microsoft.CodeAnalysis.ITypeSymbol> ToEnumerable(this DesignTimeDataContextStack stack)
        {
            var t = stack;
            while (t != null)
            {
                yield return t.DataContextType;
                t = t.Parent;
            }
        }

        /// <summary>
        /// Walks the whole chain on each call, so a null stack gives 0.
        /// </summary>
        public static int Count(this DesignTimeDataContextStack stack) => stack.ToEnumerable().Count();

        /// <summary>
        /// Returns null when the binding is null or its stack is not a DesignTimeDataContextStack.
        /// </summary>
        public static Microsoft.CodeAnalysis.ITypeSymbol GetDataContextType(this DesignTimeBinding dtBinding) => (dtBinding?.DataContextTypeStack as DesignTimeDataContextStack)?.DataContextType;

        public static DesignTimeDataContextStack GetDataContext(this DesignTimeBinding dtBinding) => dtBinding?.DataContextTypeStack as DesignTimeDataContextStack;

        /// <summary>
        /// Only for attributes holding a plain value; GetHtmlAttributeBinding reads attributes that
        /// hold a binding.
        /// </summary>
        public static string GetHtmlAttributeValue(this DesignTimeControl control, string attributeName) => control.GetHtmlAttribute(attributeName).CastTo<DesignTimePropertyValue>().Value.CastTo<string>();

        public static DesignTimeBinding GetHtmlAttributeBinding(this DesignTimeControl control, string attributeName) => control.GetHtmlAttribute(attributeName).CastTo<DesignTimePropertyBinding>().Binding;
    }
}
