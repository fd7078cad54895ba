// Stand-in for DotVVM.Framework, written from this project's calls only.
using System.Linq.Expressions;
using DotVVM.Framework.Compilation.Javascript.Ast;

namespace DotVVM.Framework.Compilation.ControlTree
{
    /// <summary>A named extra parameter visible in bindings ($index, injected services, ...).</summary>
    public abstract class BindingExtensionParameter
    {
        public string Identifier { get; }
        public ITypeDescriptor ParameterType { get; }
        public bool Inherit { get; }

        protected BindingExtensionParameter(string identifier, ITypeDescriptor type, bool inherit)
        {
            Identifier = identifier;
            ParameterType = type;
            Inherit = inherit;
        }

        public abstract Expression GetServerEquivalent(Expression controlParameter);

        public abstract JsExpression GetJsTranslation(JsExpression dataContext);
    }
}
