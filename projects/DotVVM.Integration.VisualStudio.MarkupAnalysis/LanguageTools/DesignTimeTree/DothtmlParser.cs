/*
 * Defines an exception for failed attribute creation and a design-time compiler for the base type
 * directive. The compiler first lets the framework's BaseTypeDirectiveCompiler resolve the
 * directive. It then resolves the directive's value against the Roslyn compilation, with the
 * page's namespace imports in scope, and stores that result on the same directive object before
 * returning it. The framework base types (markup control and view) are looked up by metadata name
 * in the same compilation.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Compilation.Directives;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using System;
using System.Collections.Immutable;
using System.ComponentModel.Design.Serialization;
using HintPathAttribute = DotVVM.Framework.Controls.HintPathAttribute;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Framework.Utils;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DotVVM.Framework.Security;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using System.Collections.Concurrent;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    /// <summary>
    /// The message joins the requested type's full name and the given reason, separated by a comma.
    /// </summary>
    public class AttributeCreationFailedException : Exception
    {
        public AttributeCreationFailedException(Type desiredType, string reason): base($"Could not create attribute instance of desired type: {desiredType.FullName}, {reason}")
        {
        }
    }
    /// <summary>
    /// A custom base type directive resolver with all the components needed to perform IntelliSense.
    /// </summary>
    public class DesignTimeBaseTypeDirectiveCompiler : BaseTypeDirectiveCompiler
    {
        /// <summary>
        /// The same list is passed to the base constructor, so both resolution steps see the same
        /// namespace imports.
        /// </summary>
        private readonly ImmutableList<NamespaceImport> imports;
        private readonly TypeDirectiveResolver typeDirectiveResolver;
        private readonly Compilation compilation;

        /// <summary>
        /// Each read builds a new descriptor from a fresh lookup, because Roslyn's
        /// GetTypeByMetadataName returns null when the compilation does not contain the type.
        /// </summary>
        protected override ITypeDescriptor DotvvmMarkupControlType => new DesignTimeTypeDescriptor(
            compilation.GetTypeByMetadataName(typeof(Framework.Controls.DotvvmMarkupControl).FullName));
        protected override ITypeDescriptor DotvvmViewType => new DesignTimeTypeDescriptor(
            compilation.GetTypeByMetadataName(typeof(Framework.Controls.Infrastructure.DotvvmView).FullName));

        public DesignTimeBaseTypeDirectiveCompiler(
            ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName, 
            IAbstractTreeBuilder treeBuilder, 
            bool isMarkupControl, 
            ImmutableList<NamespaceImport> imports, 
            TypeDirectiveResolver typeDirectiveResolver, 
            Compilation compilation) :  
            base(directiveNodesByName, treeBuilder, isMarkupControl, imports)
        {
            this.imports = imports;
            this.typeDirectiveResolver = typeDirectiveResolver;
            this.compilation = compilation;
        }

        /// <summary>
        /// Lets the base class resolve the directive, then adds design-time type information
        /// resolved from the directive's value range and namespace imports. The base result is
        /// assumed to be a DesignTimeBaseTypeDirective.
        /// </summary>
        protected override IAbstractBaseTypeDirective Resolve(DothtmlDirectiveNode directiveNode)
        {
            // The 'as' cast yields null if the tree builder created a different directive type,
            // and the next statement would then throw.
            var resolvedDirective = base.Resolve(directiveNode) as DesignTimeBaseTypeDirective;
            // The import directive compiler passes an empty import list, but here the page's
            // imports are in scope. The value token's text range ties the result to its position
            // in the editor.
            var resolvedInfo = typeDirectiveResolver.ResolveNameOrTypeSyntax(
                resolvedDirective.DirectiveNode.ValueNode.ValueToken.ToTextRange(), 
                new BindingParserNode[]{ resolvedDirective.NamespaceOrTypeSyntax }, 
                imports); 

            // The design-time details go onto the directive from the base call, and that same
            // object is returned.
            resolvedDirective.FillResolvedInfo(resolvedInfo);
            return resolvedDirective;
        }
    }
}
