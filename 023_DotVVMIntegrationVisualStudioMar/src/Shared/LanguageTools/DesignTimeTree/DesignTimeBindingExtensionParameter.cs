/*
 * Binding extension parameter typed with a DesignTimeTypeDescriptor, which lets design-time
 * analysis register an identifier with a known type and inherit flag in a binding.
 */
using System;
using System.Linq.Expressions;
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
        /// At design time neither a JavaScript translation nor a server expression can be made.
        /// Both overrides throw, so only the identifier, type and inherit flag are usable.
        /// </summary>
        public override JsExpression GetJsTranslation(JsExpression dataContext)
        {
            throw new NotSupportedException();
        }

        public override Expression GetServerEquivalent(Expression controlParameter)
        {
            throw new NotSupportedException();
        }
    }
}
