/*
 * Extension methods classify a design-time binding by its binding expression type and derive from
 * that what a binding may contain and what its root scope is. Control bindings use a parameter
 * named _control typed as the root control, while others use _this typed as the current data
 * context.
 */
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public static class RoslynSyntaxHelper
    {
        /// <summary>
        /// Only resource bindings forbid instance members; static content is allowed for every
        /// binding.
        /// </summary>
        public static bool IsInstanceContentAllowed(this DesignTimeBinding binding) => binding.BindingType != typeof (ResourceBindingExpression);

        public static bool IsStaticContentAllowed(this DesignTimeBinding binding) => true;

        /// <summary>
        /// Assignment is allowed only in command, static command and control command bindings.
        /// </summary>
        public static bool IsAssignmentAllowed(this DesignTimeBinding binding) => binding.IsCommand();

        public static bool IsControlBinding(this DesignTimeBinding binding)
        {
            return binding.BindingType == typeof(ControlCommandBindingExpression) ||
                   binding.BindingType == typeof(ControlPropertyBindingExpression);
        }

        public static bool IsCommand(this DesignTimeBinding binding)
        {
            return binding.BindingType == typeof(ControlCommandBindingExpression) ||
                   binding.BindingType == typeof (CommandBindingExpression) ||
                   binding.BindingType == typeof (StaticCommandBindingExpression);
        }

        public static string GetScopeParameter(this DesignTimeBinding binding)
        {
            if (!binding.IsControlBinding())
                return "_this";
            return "_control";
        }

        public static ITypeSymbol GetScopeParameterType(this DesignTimeBinding binding)
        {
            // If the stack is null, either branch returns null.
            DesignTimeDataContextStack dataContextStack = binding.DataContextTypeStack.CastTo<DesignTimeDataContextStack>();
            if (binding.BindingType == typeof (ControlPropertyBindingExpression) ||
                binding.BindingType == typeof (ControlCommandBindingExpression))
                return dataContextStack?.RootControlType;
            return dataContextStack?.DataContextTypeSymbol;
        }
    }
}
