/*
 * Builds Roslyn C# syntax: member accesses, local declarations, using directives, namespaces,
 * classes, properties, fields, methods, calls and whole SyntaxTrees tied to a Compilation. Callers
 * assemble the pieces bottom-up. Members go into CreateClass or CreateNamespace, and namespaces or
 * members go into CreateTree.
 */
using DotVVM.Framework.Compilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating
{
    public interface ISyntaxGenerator
    {
        ExpressionSyntax CreateSimpleMemberAccess(SimpleNameSyntax name, string targetName);

        /// <summary>
        /// Both overloads default expectedType to null. A call with only name and value, or with a
        /// literal null, matches both and does not compile, so pass a typed argument to pick one.
        /// </summary>
        LocalDeclarationStatementSyntax CreateLocalVariableDeclaration(string name, ExpressionSyntax value, ITypeSymbol expectedType = null);
        LocalDeclarationStatementSyntax CreateLocalVariableDeclaration(string name, ExpressionSyntax value, TypeSyntax expectedType = null);
        /// <summary>
        /// Takes a sequence of expressions with one base name and one type, and yields statements
        /// for them.
        /// </summary>
        IEnumerable<StatementSyntax> ExpressionsToVariableDeclarations(IEnumerable<ExpressionSyntax> expressions, string baseName, ITypeSymbol type);

        /// <summary>
        /// The three overloads build a using directive from an alias and a name, from a namespace
        /// string, or from a NamespaceImport.
        /// </summary>
        UsingDirectiveSyntax CreateUsingDirective(string alias, NameSyntax name);
        UsingDirectiveSyntax CreateUsingDirective(string @namespace);
        UsingDirectiveSyntax CreateUsingDirective(NamespaceImport namespaceImport);

        /// <summary>
        /// The params member array may be empty. The other overloads take one prepared namespace
        /// declaration or a sequence of them.
        /// </summary>
        SyntaxTree CreateTree(Compilation compilation, IEnumerable<UsingDirectiveSyntax> usings, string name, params MemberDeclarationSyntax[] members);
        SyntaxTree CreateTree(Compilation compilation, NamespaceDeclarationSyntax namespaceDeclaration);
        SyntaxTree CreateTree(Compilation compilation, IEnumerable<NamespaceDeclarationSyntax> namespaces);

        NamespaceDeclarationSyntax CreateNamespace(params MemberDeclarationSyntax[] members);
        NamespaceDeclarationSyntax CreateNamespace(IEnumerable<UsingDirectiveSyntax> usings, string name, params MemberDeclarationSyntax[] members);
        
        ClassDeclarationSyntax CreateClass(string name, params MemberDeclarationSyntax[] members);
        ClassDeclarationSyntax CreateClass(string name, ITypeSymbol baseType, params MemberDeclarationSyntax[] members);

        /// <summary>
        /// Properties can come from a BindingLocalParameter, from a string pair, or from a type and
        /// name with options. Access defaults to Internal in both option overloads.
        /// </summary>
        PropertyDeclarationSyntax CreateProperty(BindingLocalParameter parameter);
        PropertyDeclarationSyntax CreateProperty(ITypeSymbol propertyType, string propertyName, AccessKind access = AccessKind.Internal, bool withCustomAccessors = false, bool isReadonly = false, string fieldName = null, ExpressionSyntax customGetExpression = null, ExpressionSyntax customSetExpression = null);
        PropertyDeclarationSyntax CreateProperty(ITypeSymbol propertyType, string propertyName, ExpressionSyntax customGetExpression, AccessKind access = AccessKind.Internal, ExpressionSyntax customSetExpression = null);
        PropertyDeclarationSyntax CreateProperty(KeyValuePair<string, string> pair);

        /// <summary>
        /// Defaults are Internal access, not static, not readonly, and a null
        /// initialisationExpression.
        /// </summary>
        FieldDeclarationSyntax CreateField(ITypeSymbol type, string name, AccessKind access = AccessKind.Internal, bool isStatic = false, bool isReadonly = false, ExpressionSyntax initialisationExpression = null);
        
        /// <summary>
        /// Parameters arrive as a name-to-type Dictionary, so parameter names are unique keys. The
        /// argument defaults to null.
        /// </summary>
        MethodDeclarationSyntax CreateMethod(ITypeSymbol returns, string name, AccessKind access = AccessKind.Internal, bool isStatic = false, Dictionary<string, ITypeSymbol> arguments = null);
        MethodDeclarationSyntax CreateMethod(string name, params StatementSyntax[] statements);

        ExpressionSyntax CreateMemberAccess(string[] accessedFromMembers, SimpleNameSyntax finalMember);
        /// <summary>
        /// A call with only methodName, or with null as the second argument, matches both this
        /// string overload and the string[] one, so it does not compile.
        /// </summary>
        ExpressionSyntax CreateMethodCall(string methodName, string methodArgumanName = null, ITypeSymbol typeArgument = null, string[] accessedFromMembers = null);
        ExpressionSyntax CreateMethodCall(string methodName, string[] methodArgumanNames = null, ITypeSymbol typeArgument = null, string[] accessedFromMembers = null);

        ExpressionSyntax CreateVoidDefault();
        ExpressionSyntax CreateArrayInitializer(TypeSyntax arrayItemType, ExpressionSyntax[] Initializers);
        (PropertyDeclarationSyntax, FieldDeclarationSyntax) CreateDotvvmPropertyAndField(ITypeSymbol propertyType, string controlName, string propertyName);
    }
}
