/*
 * Gives design-time analysis an extension parameter that carries only its identifier, type and
 * inherit flag. Both translation methods throw NotImplementedDotvvmFunctionException, so it serves
 * for type resolution and never for code generation.
 */
using System.Linq.Expressions;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Javascript.Ast;
using DotVVM.Integration.VisualStudio.Common.Exceptions;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimeExtensionParameter : BindingExtensionParameter
    {
        public DesignTimeExtensionParameter(string identifier, ITypeDescriptor type, bool inherit) : base(identifier, type, inherit)
        {
        }

        /// <summary>
        /// This throws the extension's own exception type instead of the framework's
        /// NotSupportedException, so callers catching one will not catch the other.
        /// </summary>
        public override Expression GetServerEquivalent(Expression controlParameter)
        {
            throw new NotImplementedDotvvmFunctionException();
        }

        public override JsExpression GetJsTranslation(JsExpression dataContext)
        {
            throw new NotImplementedDotvvmFunctionException();
        }
    }
}
