/*
 * Declares a contract for building Roslyn C# syntax nodes, from member access and local
 * declarations up to using directives, properties, fields, methods, classes, namespaces and whole
 * syntax trees. The results nest: member nodes go into classes and namespaces, and namespaces or
 * members go into trees.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating
{
    public interface ISyntaxGenerator
    {
        ExpressionSyntax CreateSimpleMemberAccess(SimpleNameSyntax name, string targetName);
        LocalDeclarationStatementSyntax CreateLocalVariableDeclaration(string name, ExpressionSyntax value, ITypeSymbol expectedType = null);
        LocalDeclarationStatementSyntax CreateLocalVariableDeclaration(string name, ExpressionSyntax value, TypeSyntax expectedType = null);
        /// <summary>
        /// Takes one base name and one type symbol for all of the given expressions, and returns
        /// general statements rather than local declaration nodes.
        /// </summary>
        IEnumerable<StatementSyntax> ExpressionsToVariableDeclarations(IEnumerable<ExpressionSyntax> expressions, string baseName, ITypeSymbol type);
        UsingDirectiveSyntax CreateUsingDirective(string alias, NameSyntax name);
        UsingDirectiveSyntax CreateUsingDirective(string @namespace);
        UsingDirectiveSyntax CreateUsingDirective(DotVVM.Framework.Compilation.NamespaceImport namespaceImport);
        /// <summary>
        /// Trees can be made three ways: from usings, a namespace name and members; from one
        /// namespace; or from several namespaces.
        /// </summary>
        SyntaxTree CreateTree(IEnumerable<UsingDirectiveSyntax> usings, string name, params MemberDeclarationSyntax[] members);
        SyntaxTree CreateTree(NamespaceDeclarationSyntax namespaceDeclaration);
        SyntaxTree CreateTree(IEnumerable<NamespaceDeclarationSyntax> namespaces);
        /// <summary>
        /// This overload is given only members, with no usings or namespace name.
        /// </summary>
        NamespaceDeclarationSyntax CreateNamespace(params MemberDeclarationSyntax[] members);
        NamespaceDeclarationSyntax CreateNamespace(IEnumerable<UsingDirectiveSyntax> usings, string name, params MemberDeclarationSyntax[] members);
        ClassDeclarationSyntax CreateClass(string name, params MemberDeclarationSyntax[] members);
        /// <summary>
        /// Takes a string key paired with a type symbol, the same pairing that CreateMethod uses
        /// for its arguments dictionary.
        /// </summary>
        PropertyDeclarationSyntax CreateProperty(KeyValuePair<string, ITypeSymbol> pair);
        /// <summary>
        /// With every default kept, the property is internal, has no backing field and is not
        /// readonly, and fieldName is an empty string.
        /// </summary>
        PropertyDeclarationSyntax CreateProperty(ITypeSymbol propertyType, string propertyName, AccessKind access = AccessKind.Internal, bool withBackingField = false, bool isReadonly = false, string fieldName = "");
        FieldDeclarationSyntax CreateField(ITypeSymbol type, string name, AccessKind access = AccessKind.Internal, bool isStatic = false, bool isReadonly = false);
        /// <summary>
        /// arguments maps parameter names to type symbols and defaults to null, so callers may
        /// leave it out.
        /// </summary>
        MethodDeclarationSyntax CreateMethod(ITypeSymbol returns, string name, AccessKind access = AccessKind.Internal, bool isStatic = false, Dictionary<string, ITypeSymbol> arguments = null);
        /// <summary>
        /// Takes only a name and statements, with no return type or access kind.
        /// </summary>
        MethodDeclarationSyntax CreateMethod(string name, params StatementSyntax[] statements);
    }
}
