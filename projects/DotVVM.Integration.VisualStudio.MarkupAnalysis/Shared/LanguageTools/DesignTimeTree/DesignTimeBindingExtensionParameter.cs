/*
 * Lets design-time analysis register a binding extension parameter with a resolved type
 * descriptor. It supports type checking only: asking it for a JavaScript or server translation
 * throws NotSupportedException.
 */
using System.Linq.Expressions;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Javascript.Ast;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree
{
    public class DesignTimeBindingExtensionParameter : BindingExtensionParameter
    {
        public DesignTimeBindingExtensionParameter(string identifier, DesignTimeTypeDescriptor designTimeTypeDescriptor, bool inherit)
            : base(identifier, designTimeTypeDescriptor, inherit)
        {
        }

        /// <summary>
        /// Callers must not request translations during design-time analysis; both overrides throw
        /// unconditionally.
        /// </summary>
        public override JsExpression GetJsTranslation(JsExpression dataContext)
            => throw new System.NotSupportedException();

        public override Expression GetServerEquivalent(Expression controlParameter)
            => throw new System.NotSupportedException();
    }
}
