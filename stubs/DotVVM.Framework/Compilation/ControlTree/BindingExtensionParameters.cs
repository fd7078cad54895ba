// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Linq.Expressions;
using DotVVM.Framework.Compilation.Javascript.Ast;

namespace DotVVM.Framework.Compilation.ControlTree
{
    // The extension parameters the markup compiler creates itself. Their runtime translations are not part of this
    // stand-in (design-time code only reads Identifier, ParameterType and Inherit).

    /// <summary>A service injected by @service name = Type.</summary>
    public class InjectedServiceExtensionParameter : BindingExtensionParameter
    {
        public InjectedServiceExtensionParameter(string identifier, ITypeDescriptor type) : base(identifier, type, true)
        {
        }

        public override Expression GetServerEquivalent(Expression controlParameter) => throw new NotSupportedException();
        public override JsExpression GetJsTranslation(JsExpression dataContext) => throw new NotSupportedException();
    }

    /// <summary>_control: the markup control the binding is in.</summary>
    public class CurrentMarkupControlExtensionParameter : BindingExtensionParameter
    {
        public CurrentMarkupControlExtensionParameter(ITypeDescriptor controlType) : base("_control", controlType, true)
        {
        }

        /// <summary>
        /// In this stub both translations throw NotSupportedException, while DotVVM translates
        /// _control into a server expression built from the control parameter and into client-side
        /// JavaScript.
        /// </summary>
        public override Expression GetServerEquivalent(Expression controlParameter) => throw new NotSupportedException();
        public override JsExpression GetJsTranslation(JsExpression dataContext) => throw new NotSupportedException();
    }

    public class BindingPageInfoExtensionParameter : BindingExtensionParameter
    {
        public BindingPageInfoExtensionParameter(string identifier, ITypeDescriptor type) : base(identifier, type, true)
        {
        }

        public override Expression GetServerEquivalent(Expression controlParameter) => throw new NotSupportedException();
        public override JsExpression GetJsTranslation(JsExpression dataContext) => throw new NotSupportedException();
    }

    public class BindingCollectionInfoExtensionParameter : BindingExtensionParameter
    {
        public BindingCollectionInfoExtensionParameter(string identifier, ITypeDescriptor type) : base(identifier, type, false)
        {
        }

        public override Expression GetServerEquivalent(Expression controlParameter) => throw new NotSupportedException();
        public override JsExpression GetJsTranslation(JsExpression dataContext) => throw new NotSupportedException();
    }

    public class CurrentCollectionIndexExtensionParameter : BindingExtensionParameter
    {
        public CurrentCollectionIndexExtensionParameter(string identifier, ITypeDescriptor type) : base(identifier, type, false)
        {
        }

        /// <summary>
        /// Both translations throw here, while DotVVM gives the current collection index on the
        /// server and in client-side JavaScript.
        /// </summary>
        public override Expression GetServerEquivalent(Expression controlParameter) => throw new NotSupportedException();
        public override JsExpression GetJsTranslation(JsExpression dataContext) => throw new NotSupportedException();
    }
}
