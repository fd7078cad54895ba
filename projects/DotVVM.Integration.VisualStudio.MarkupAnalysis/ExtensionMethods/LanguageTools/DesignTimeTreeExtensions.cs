/*
 * Extension helpers over the design-time markup tree. They tell whether a parsed root is a page by
 * comparing its metadata type name with DotvvmView, flatten a data-context stack into its chain of
 * type symbols, and read a control's HTML attribute either as a plain string value or as a
 * binding. Both attribute readers cast through FunctionalExtensions.CastTo and rely on the
 * attribute being of the expected kind.
 */
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls.Infrastructure;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    public static class DesignTimeTreeExtensions
    {
        /// <summary>
        /// Returns null when the root, its metadata or its type is missing, so callers can tell
        /// "unknown" apart from "not a page". Otherwise it is true only when the full type name
        /// equals DotvvmView's, so a type that merely derives from DotvvmView gives false.
        /// </summary>
        public static bool? IsFilePage(this DesignTimeTreeRoot dttr)
        {
            var typeName = dttr?.Metadata?.Type?.FullName;

            if (typeName == null) return null;

            return typeName == typeof(DotvvmView).ToString();
        }

        public static IEnumerable<ITypeSymbol> ToEnumerable(this DesignTimeDataContextStack stack)
        {
            // Yields lazily: first the given stack's own type symbol, then each parent's. A null
            // stack gives an empty sequence.
            while (stack != null)
            {
                yield return stack.DataContextTypeSymbol;
                stack = stack.Parent;
            }
        }

        public static int Count(this DesignTimeDataContextStack stack)
        {
            // Walks the whole parent chain on every call.
            return stack.ToEnumerable().Count();
        }

        public static DesignTimeDataContextStack GetDataContext(this DesignTimeBinding dtBinding)
        {
            // Returns null for a null binding or when its stack is not a
            // DesignTimeDataContextStack.
            return dtBinding?.DataContextTypeStack as DesignTimeDataContextStack;
        }

        public static string GetHtmlAttributeValue(this DesignTimeControl control, string attributeName)
        {
            var property = FunctionalExtensions.CastTo<DesignTimePropertyValue>(control.GetHtmlAttribute(attributeName));
            return FunctionalExtensions.CastTo<string>(property.Value);
        }

        public static DesignTimeBinding GetHtmlAttributeBinding(this DesignTimeControl control, string attributeName)
        {
            var property = FunctionalExtensions.CastTo<DesignTimePropertyBinding>(control.GetHtmlAttribute(attributeName));
            return property.Binding;
        }
    }
}
