/*
 * Binding extension parameter that accepts any ITypeDescriptor, not only a design-time one. It
 * supplies just an identifier, a type and an inherit flag to the base class.
 */
using System;
using System.Linq.Expressions;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Javascript.Ast;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimeExtensionParameter : BindingExtensionParameter
    {
        public DesignTimeExtensionParameter(string identifier, ITypeDescriptor type, bool inherit) 
            : base(identifier, type, inherit)
        {
        }

        /// <summary>
        /// Neither a server expression nor a JavaScript translation can be produced; both overrides
        /// throw NotSupportedException.
        /// </summary>
        public override Expression GetServerEquivalent(Expression controlParameter)
        {
            throw new NotSupportedException();
        }

        public override JsExpression GetJsTranslation(JsExpression dataContext)
        {
            throw new NotSupportedException();
        }
    }
}
