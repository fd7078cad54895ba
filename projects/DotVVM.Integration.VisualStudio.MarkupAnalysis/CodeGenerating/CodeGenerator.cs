/*
 * Declares the accessibility choices for generated members and the contract for adding C# members
 * to a class inside a Roslyn compilation unit. Six of the eight methods take an optional
 * formatOutput flag that defaults to true, and where an access parameter appears it defaults to
 * Internal.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

using DotVVM.Framework.Controls;
using DotVVM.Framework.Routing;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using Microsoft.CodeAnalysis.Formatting;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating
{
    /// <summary>
    /// Accessibility modifier used for a generated member.
    /// </summary>
    public enum AccessKind
    {
        /// <summary>
        /// Public is the first member, so default(AccessKind) is Public, while the interface
        /// parameters default to Internal instead.
        /// </summary>
        Public,
        Internal,
        Protected,
        Private
    }

    /// <summary>
    /// Each method returns a compilation unit with the member added to classType. Roslyn syntax
    /// trees are immutable, so the root passed in stays unchanged and callers must use the returned
    /// one.
    /// </summary>
    public interface ICodeGenerator
    {
        CompilationUnitSyntax AddPropertyWithDefaultValue(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType,
            ITypeSymbol propertyType, string propertyName, object initialValue, bool formatOutput = true, AccessKind access = AccessKind.Internal, bool isReadonly = false);

        /// <summary>
        /// withBackingField and isReadonly both default to false, so a call that omits them
        /// requests neither.
        /// </summary>
        CompilationUnitSyntax AddProperty(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType, 
            ITypeSymbol propertyType, string propertyName, bool formatOutput = true, AccessKind access = AccessKind.Internal, bool withBackingField = false, bool isReadonly = false);

        CompilationUnitSyntax AddField(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType,
            ITypeSymbol fieldType, string fieldName, bool formatOutput = true, AccessKind access = AccessKind.Internal, bool isStatic = false, bool isReadonly = false);

        /// <summary>
        /// arguments defaults to null; keyed by name, the dictionary gives each parameter one type,
        /// so two parameters cannot share a name.
        /// </summary>
        CompilationUnitSyntax AddMethod(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType,
            ITypeSymbol returnType, string methodName, bool formatOutput = true, AccessKind access = AccessKind.Internal, bool isStatic = false, 
            Dictionary<string, ITypeSymbol> arguments = null);

        /// <summary>
        /// T is the element type of defaultValues only; the property's type is passed separately as
        /// a symbol.
        /// </summary>
        CompilationUnitSyntax AddListProperty<T>(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType, ITypeSymbol propertyType,
            string listName, bool formatOutput = true, AccessKind access = AccessKind.Internal, bool isStatic = false, IEnumerable<T> defaultValues = null);

        CompilationUnitSyntax AddMemberToClass(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType,
            MemberDeclarationSyntax memberDeclaration, bool formatOutput = true);

        /// <summary>
        /// Unlike the other members, the target class is named by a string rather than an
        /// ITypeSymbol, and no format or access option is offered.
        /// </summary>
        CompilationUnitSyntax AddDotvvmProperty(Workspace workspace, CompilationUnitSyntax root, string classTypeName, string propertyName, ITypeSymbol propertyType);

        /// <summary>
        /// The target is given as a method symbol rather than a class, and no formatting flag is
        /// offered.
        /// </summary>
        CompilationUnitSyntax AddMarkupWithCodeRegistrationStatement(Workspace workspace, CompilationUnitSyntax root, IMethodSymbol method, string controlPrefix, string controlName, string controlWebPath);
    }
}
