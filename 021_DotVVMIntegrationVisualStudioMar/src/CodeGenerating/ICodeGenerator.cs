/*
 * Contract for adding members to a C# class with Roslyn. Each method takes a Workspace, a
 * compilation unit and the symbol of the target class, and returns a compilation unit, because
 * Roslyn syntax trees are immutable and a change means a new tree. Every method has optional
 * arguments: formatOutput defaults to true and access to Internal. AddMemberToClass accepts any
 * member declaration, while the other methods describe a property, field, method or list property
 * by type, name and flags.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating
{
    public interface ICodeGenerator
    {
        CompilationUnitSyntax AddPropertyWithDefaultValue(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType, ITypeSymbol propertyType, string propertyName, object initialValue, bool formatOutput = true, AccessKind access = AccessKind.Internal, bool isReadonly = false);

        CompilationUnitSyntax AddProperty(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType, ITypeSymbol propertyType, string propertyName, bool formatOutput = true, AccessKind access = AccessKind.Internal, bool withBackingField = false, bool isReadonly = false);

        CompilationUnitSyntax AddField(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType, ITypeSymbol fieldType, string fieldName, bool formatOutput = true, AccessKind access = AccessKind.Internal, bool isStatic = false, bool isReadonly = false);

        /// <summary>
        /// The arguments dictionary maps parameter names to their types and defaults to null.
        /// </summary>
        CompilationUnitSyntax AddMethod(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType, ITypeSymbol returnType, string methodName, bool formatOutput = true, AccessKind access = AccessKind.Internal, bool isStatic = false, Dictionary<string, ITypeSymbol> arguments = null);

        /// <summary>
        /// The list property is typed by propertyType, with optional initial elements of type T in
        /// defaultValues.
        /// </summary>
        CompilationUnitSyntax AddListProperty<T>(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType, ITypeSymbol propertyType, string listName,  bool formatOutput = true, AccessKind access = AccessKind.Internal, bool isStatic = false, IEnumerable<T> defaultValues = null);

        CompilationUnitSyntax AddMemberToClass(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType, MemberDeclarationSyntax memberDeclaration, bool formatOutput = true);
    }
}
