/*
 * Builds and edits C# source with Roslyn syntax trees, for adding fields, properties, methods and
 * list properties to an existing class and for assembling standalone methods, locals, using
 * directives, namespaces and whole trees. Each Add method follows the same path: AddUsingIfMissing
 * imports the namespaces the member's type needs, a Create helper builds the declaration, and
 * AddMemberToClass inserts it into the matching class, rejects duplicates and formats the result
 * if asked. Syntax nodes are immutable, so every step returns a new compilation unit, and callers
 * must keep using the returned root rather than the one they passed in. Default values become
 * literal syntax through ObjectToLiteralExpression and ObjectToLiteral.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Formatting;
using System.Collections;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using Microsoft.CodeAnalysis.Options;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating
{
    /// <summary>
    /// Has no fields, so each call depends only on its arguments and one instance can serve every
    /// caller.
    /// </summary>
    public class RoslynCodeGenerator : ICodeGenerator, ISyntaxGenerator
    {

        /// <summary>
        /// Produces an auto-property with an initializer. For an int property named Count with
        /// initialValue 5, the class gains roughly "internal int Count { get; set; } = 5;".
        /// </summary>
        public CompilationUnitSyntax AddPropertyWithDefaultValue(Microsoft.CodeAnalysis.Workspace workspace,
            CompilationUnitSyntax root,
            ITypeSymbol classType,
            ITypeSymbol propertyType,
            string propertyName,
            object initialValue,
            bool formatOutput = true,
            AccessKind access = AccessKind.Internal,
            bool isReadonly = false)
        {
            // Types are written by their minimal name, so their namespace must be imported; for
            // int this adds "using System;" when no using with that name exists yet.
            root = AddUsingIfMissing(root, propertyType);
            
            var property = CreateProperty(propertyType, propertyName, access, false, isReadonly);
            // The initializer needs the closing semicolon; without it the property is printed as
            // int X { get; set; } = 5 with no semicolon. When initialValue has a type
            // ObjectToLiteralExpression does not handle, it returns null and the property is added
            // without an initializer.
            var initializer = ObjectToLiteralExpression(initialValue);
            if (initializer != null)
                property = property.WithInitializer(SyntaxFactory.EqualsValueClause(initializer))
                                   .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken));
            // formatOutput is passed on here, so the caller can turn formatting off for this
            // method.
            root = AddMemberToClass(workspace, root, classType, property, formatOutput);

            return root;
        }

        /// <summary>
        /// With withBackingField the field is inserted first and the property second, so the field
        /// appears before the property in the class; if the field already exists, the duplicate
        /// exception is thrown before the property is touched.
        /// </summary>
        public CompilationUnitSyntax AddProperty(Microsoft.CodeAnalysis.Workspace workspace,
            CompilationUnitSyntax root,
            ITypeSymbol classType,
            ITypeSymbol propertyType,
            string propertyName,
            bool formatOutput = true,
            AccessKind access = AccessKind.Internal,
            bool withBackingField = false,
            bool isReadonly = false)
        {
            root = AddUsingIfMissing(root, propertyType);

            // Stays empty unless a backing field is requested; CreateProperty reads fieldName only
            // in that case.
            string fieldName = "";
            if (withBackingField)
            {
                // The field name is the result of ToSnakeCase on the property name, prefixed with
                // an underscore; the property's accessors then read and write that exact name.
                fieldName = string.Format("_{0}", ((string) propertyName).ToSnakeCase());

                root = AddUsingIfMissing(root, propertyType);
                // The field gets the same access modifier as the property and is never static or
                // readonly here, even when isReadonly is set for the property.
                var field = CreateField(propertyType, fieldName, access, false, false);
                // No formatOutput argument is passed here or on the property insert, so
                // AddMemberToClass uses its default of true.
                root = AddMemberToClass(workspace, root, classType, field);
            }

            var property = CreateProperty(propertyType, propertyName, access, withBackingField, isReadonly, fieldName);
            root = AddMemberToClass(workspace, root, classType, property);

            return root;
        }

        /// <summary>
        /// Adds one field with no initializer to the class. The modifiers appear in the order
        /// access, readonly, static.
        /// </summary>
        public CompilationUnitSyntax AddField(Microsoft.CodeAnalysis.Workspace workspace,
            CompilationUnitSyntax root,
            ITypeSymbol classType,
            ITypeSymbol fieldType,
            string fieldName,
            bool formatOutput = true,
            AccessKind access = AccessKind.Internal,
            bool isStatic = false,
            bool isReadonly = false)
        {
            root = AddUsingIfMissing(root, fieldType);

            var field = CreateField(fieldType, fieldName, access, isStatic, isReadonly);
            root = AddMemberToClass(workspace, root, classType, field);

            return root;
        }

        /// <summary>
        /// Adds a method stub whose body throws NotImplementedException, so the generated code
        /// compiles before it is written.
        /// </summary>
        public CompilationUnitSyntax AddMethod(Microsoft.CodeAnalysis.Workspace workspace,
            CompilationUnitSyntax root,
            ITypeSymbol classType,
            ITypeSymbol returnType,
            string methodName,
            bool formatOutput = true,
            AccessKind access = AccessKind.Internal,
            bool isStatic = false,
            Dictionary<string, ITypeSymbol> arguments = null)
        {
            // Only the return type's namespace is imported here; parameter types in arguments are
            // written by their minimal names without an import step.
            root = AddUsingIfMissing(root, returnType);

            var method = CreateMethod(returnType, methodName, access, isStatic, arguments);
            root = AddMemberToClass(workspace, root, classType, method);

            return root;
        }

        /// <summary>
        /// Builds a list-typed auto-property with a collection initializer. With propertyType
        /// List&lt;int&gt; and defaultValues {1, 2} the result is roughly "List&lt;int&gt; Name {
        /// get; set; } = new List&lt;int&gt; { 1, 2 };".
        /// </summary>
        public CompilationUnitSyntax AddListProperty<T>(Microsoft.CodeAnalysis.Workspace workspace,
            CompilationUnitSyntax root,
            ITypeSymbol classType,
            ITypeSymbol propertyType,
            string listName,
            bool formatOutput = true,
            AccessKind access = AccessKind.Internal,
            bool isStatic = false,
            IEnumerable<T> defaultValues = null)
        {
            // T must be a value type or string, because only such values can be turned into
            // literals; any other T throws ArgumentException before the tree is touched.
            if (!(typeof(T).IsValueType || typeof (T) == typeof (string)))
                throw new ArgumentException(string.Format("{0} can consist only from value types", nameof(defaultValues)));

            // For a generic list this also imports the namespaces of its type arguments, through
            // the recursion in AddUsingIfMissing.
            root = AddUsingIfMissing(root, propertyType);

            var property = CreateProperty(propertyType, listName, access, false, false);

            // Values that ObjectToLiteralExpression cannot turn into a literal give null and are
            // dropped by the Where filter, so they are left out silently. A null or empty
            // defaultValues still produces an empty initializer, so the property always starts
            // with a new instance.
            var initializeExpression = SyntaxFactory.ObjectCreationExpression(
                SyntaxFactory.IdentifierName(TypeSymbolToMinimalIdentifier(propertyType)))
                .WithInitializer(SyntaxFactory.InitializerExpression(
                                     SyntaxKind.CollectionInitializerExpression,
                                     SyntaxFactory.SeparatedList<ExpressionSyntax>(
                                         (defaultValues ?? Enumerable.Empty<T>()).Select(o => ObjectToLiteralExpression(o))
                                             .Where(e => e != null))));
            
            property = property.WithInitializer(SyntaxFactory.EqualsValueClause(initializeExpression));
            // The semicolon is needed after an initializer; without it the property text would end
            // with the closing brace of the collection.
            property = property.WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken));
            
            root = AddMemberToClass(workspace, root, classType, property);
            return root;
        }

        /// <summary>
        /// arguments maps each parameter name to its type, and the parameters follow the
        /// dictionary's enumeration order. Modifiers come out in the order access, then static.
        /// </summary>
        public MethodDeclarationSyntax CreateMethod(ITypeSymbol returns, string name, AccessKind access, bool isStatic, Dictionary<string, ITypeSymbol> arguments)
        {
            var method = SyntaxFactory.MethodDeclaration(SyntaxFactory.IdentifierName(TypeSymbolToMinimalIdentifier(returns)),
                SyntaxFactory.Identifier(name));
            method = method.AddModifiers(AccessKindToSyntaxModifier(access));
            
            if (isStatic)
            {
                method = method.AddModifiers(SyntaxFactory.Token(SyntaxKind.StaticKeyword));
            }

            // A SeparatedList needs one comma fewer than it has nodes, hence Count - 1: two
            // arguments give "(int a, string b)". With null or empty arguments the default empty
            // parameter list "()" stays.
            if (arguments?.Count > 0)
            {
                method = method.WithParameterList(
                    SyntaxFactory.ParameterList(
                        SyntaxFactory.SeparatedList(arguments.Select(a => SyntaxFactory.Parameter(SyntaxFactory.Identifier(a.Key))
                            .WithType(SyntaxFactory.IdentifierName(TypeSymbolToMinimalIdentifier(a.Value)))),
                            Enumerable.Repeat(SyntaxFactory.Token(SyntaxKind.CommaToken), (arguments.Count - 1)))));
            }
            // The exception type is written by its simple name, so the target file needs System in
            // scope for it to bind.
            method = method.WithBody(
                    SyntaxFactory.Block(SyntaxFactory.ThrowStatement(SyntaxFactory.ObjectCreationExpression(SyntaxFactory.ParseTypeName("NotImplementedException"))
                        .WithArgumentList(SyntaxFactory.ArgumentList()))));
            return method;
        }

        /// <summary>
        /// Builds a void method with the given statements and no modifiers, so inside a class it is
        /// private by C# default.
        /// </summary>
        public MethodDeclarationSyntax CreateMethod(string name, params StatementSyntax[] statements)
        {
            return SyntaxFactory.MethodDeclaration(
                SyntaxFactory
                    .PredefinedType(SyntaxFactory.Token(SyntaxKind.VoidKeyword)),
                SyntaxFactory.Identifier(name))
                .WithBody(SyntaxFactory.Block(statements));
        }

        /// <summary>
        /// Declares a single variable with no initializer, e.g. "private static int _count;" for
        /// Private with isStatic.
        /// </summary>
        public FieldDeclarationSyntax CreateField(ITypeSymbol type, string name, AccessKind access, bool isStatic, bool isReadonly)
        {
            var field = SyntaxFactory.FieldDeclaration(
                SyntaxFactory
                    .VariableDeclaration(
                        SyntaxFactory.IdentifierName(TypeSymbolToMinimalIdentifier(type)))
                    .WithVariables(
                        SyntaxFactory.SeparatedList<VariableDeclaratorSyntax>(
                            new SyntaxNodeOrToken[]{
                                SyntaxFactory.VariableDeclarator(name)})));
            field = field.AddModifiers(AccessKindToSyntaxModifier(access));
            
            if (isReadonly)
            {
                field = field.AddModifiers(SyntaxFactory.Token(SyntaxKind.ReadOnlyKeyword));
            }
            if (isStatic)
            {
                field = field.AddModifiers(SyntaxFactory.Token(SyntaxKind.StaticKeyword));
            }

            return field;
        }

        /// <summary>
        /// Creates a get-only property with no access modifier. The type is written with the
        /// symbol's full display string, or as object when the type is null.
        /// </summary>
        public PropertyDeclarationSyntax CreateProperty(KeyValuePair<string, ITypeSymbol> pair) =>
            SyntaxFactory.PropertyDeclaration(
                SyntaxFactory.ParseTypeName(pair.Value?.ToDisplayString() ?? "object"),
                pair.Key)
                .WithAccessorList(
                    SyntaxFactory.AccessorList(
                        SyntaxFactory.Token(SyntaxKind.OpenBraceToken),
                        SyntaxFactory.SingletonList(
                            SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)),
                        SyntaxFactory.Token(SyntaxKind.CloseBraceToken)));

        /// <summary>
        /// Without a backing field this gives an auto-property "{ get; set; }". With one, the
        /// accessors read and assign fieldName explicitly, so fieldName must then be the name of an
        /// existing or newly added field. In both cases isReadonly just leaves out the setter.
        /// </summary>
        public PropertyDeclarationSyntax CreateProperty(
            ITypeSymbol propertyType,
            string propertyName,
            AccessKind access = AccessKind.Internal,
            bool withBackingField = false,
            bool isReadonly = false,
            string fieldName = null)
        {
            PropertyDeclarationSyntax property =
                SyntaxFactory.PropertyDeclaration(
                    SyntaxFactory.IdentifierName(
                        SyntaxFactory.Identifier(
                            TypeSymbolToMinimalIdentifier(propertyType))),
                    propertyName).AddModifiers(AccessKindToSyntaxModifier(access));

            if (withBackingField)
            {
                property = property.AddAccessorListAccessors(
                    SyntaxFactory
                        .AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)
                        .WithBody(
                            SyntaxFactory.Block(
                                SyntaxFactory.List<ReturnStatementSyntax>(
                                new ReturnStatementSyntax[]{
                                    SyntaxFactory.ReturnStatement(
                                        SyntaxFactory.IdentifierName(fieldName))}))));
                // The setter assigns the implicit value parameter to the field, e.g. "set { _name
                // = value; }".
                if (!isReadonly)
                {
                    property = property.AddAccessorListAccessors(
                        SyntaxFactory.AccessorDeclaration(SyntaxKind.SetAccessorDeclaration,
                            SyntaxFactory.Block(
                                SyntaxFactory.List(
                            new ExpressionStatementSyntax[]{SyntaxFactory.ExpressionStatement(
                                        SyntaxFactory.AssignmentExpression(
                                            SyntaxKind.SimpleAssignmentExpression,
                                            SyntaxFactory.IdentifierName(fieldName),
                                            SyntaxFactory.IdentifierName("value")))}))));
                }
            }
            else
            {
                // Accessors without a body need an explicit semicolon token to print as "get;"
                // instead of a bare "get".
                property = property.AddAccessorListAccessors(
                    SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)
                        .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken)));
                if (!isReadonly)
                {
                    property = property.AddAccessorListAccessors(
                        SyntaxFactory.AccessorDeclaration(SyntaxKind.SetAccessorDeclaration)
                            .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken)));
                }
            }
            return property;
        }

        /// <summary>
        /// If no class matches classType the member is dropped without an error, and the root is
        /// returned unchanged apart from formatting.
        /// </summary>
        public CompilationUnitSyntax AddMemberToClass(Microsoft.CodeAnalysis.Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType,
            MemberDeclarationSyntax memberDeclaration, bool formatOutput = true)
        {
            // The class is matched only by its simple name (see GetClassByType), so the first
            // class with that name anywhere in the file is used, including a nested one.
            var classSyntax = GetClassByType(root, classType);

            if (classSyntax != null)
            {
                // DescendantNodes walks the whole class, so members of nested types are compared
                // too; any member for which IsSameAs holds stops the insert with
                // MemberWithSameIdentifierAlreadyExistsException.
                if (classSyntax.DescendantNodes().OfType<MemberDeclarationSyntax>().Any(m => m.IsSameAs(memberDeclaration)))
                    throw new MemberWithSameIdentifierAlreadyExistsException($"Member with this identifier already exists.");
                // AddMembers appends, so new members always land at the end of the class body.
                var newClass = classSyntax.AddMembers(memberDeclaration);
                // ReplaceNode works here because classSyntax was found in this same root; a node
                // from another tree would not be found.
                root = root.ReplaceNode(classSyntax, newClass);
            }

            if (formatOutput)
            {
                // Formatting uses the workspace's options and reformats the whole compilation
                // unit, not only the new member.
                root = Formatter.Format(root, workspace) as CompilationUnitSyntax;     
            }

            return root;
        }

        /// <summary>
        /// Gives "targetName.name", e.g. items.Count for targetName "items" and name Count.
        /// </summary>
        public ExpressionSyntax CreateSimpleMemberAccess(SimpleNameSyntax name, string targetName)
        {
            return SyntaxFactory.MemberAccessExpression(
                SyntaxKind.SimpleMemberAccessExpression,
                SyntaxFactory.IdentifierName(targetName),
                name);
        }

        /// <summary>
        /// A null expectedType passes null on as a TypeSyntax, which the other overload turns into
        /// var.
        /// </summary>
        public LocalDeclarationStatementSyntax CreateLocalVariableDeclaration(string name, ExpressionSyntax value, ITypeSymbol expectedType = null)
        {
            return CreateLocalVariableDeclaration(name, value, expectedType == null ? null : SyntaxFactory.ParseTypeName(expectedType.ToDisplayString()));
        }

        public LocalDeclarationStatementSyntax CreateLocalVariableDeclaration(string name, ExpressionSyntax value, TypeSyntax expectedType = null)
        {
            // Without an explicit type the declaration uses var, e.g. "var total = a + b;", so
            // value must have a type the compiler can infer.
            var type = expectedType ?? SyntaxFactory.IdentifierName("var");
            return SyntaxFactory.LocalDeclarationStatement(
                    SyntaxFactory.VariableDeclaration(type)
                      .WithVariables(
                          SyntaxFactory.SeparatedList<VariableDeclaratorSyntax>(
                              new SyntaxNodeOrToken[] { SyntaxFactory.VariableDeclarator(name).WithInitializer(
                                  SyntaxFactory.EqualsValueClause(value)) })
                      ));
        }

        /// <summary>
        /// Names each declaration from baseName and a running number: baseName "item" gives item_0,
        /// item_1 and so on. The iterator is lazy and numericId is local to each enumeration, so
        /// enumerating again starts over at item_0.
        /// </summary>
        public IEnumerable<StatementSyntax> ExpressionsToVariableDeclarations(IEnumerable<ExpressionSyntax> expressions, string baseName, ITypeSymbol type)
        {
            int numericId = 0;
            foreach (ExpressionSyntax expr in expressions)
            {
                yield return CreateLocalVariableDeclaration($"{baseName}_{numericId}", expr, type);
                System.Threading.Interlocked.Increment(ref numericId);
            }
        }

        /// <summary>
        /// A null alias gives "using N;", any other alias gives "using Alias = N;".
        /// </summary>
        public UsingDirectiveSyntax CreateUsingDirective(string alias, NameSyntax name)
        {
            if (alias == null)
                return SyntaxFactory.UsingDirective(name);
            return SyntaxFactory.UsingDirective(SyntaxFactory.NameEquals(alias), name);
        }

        public UsingDirectiveSyntax CreateUsingDirective(string @namespace) =>
            CreateUsingDirective(null, SyntaxFactory.ParseName(@namespace));

        /// <summary>
        /// Translates a DotVVM namespace import into the matching using directive, keeping its
        /// alias when it has one.
        /// </summary>
        public UsingDirectiveSyntax CreateUsingDirective(DotVVM.Framework.Compilation.NamespaceImport namespaceImport)
        {
            if (!namespaceImport.HasAlias)
                return CreateUsingDirective(namespaceImport.Namespace);
            return CreateUsingDirective(namespaceImport.Alias, SyntaxFactory.ParseName(namespaceImport.Namespace));
        }

        /// <summary>
        /// The usings end up inside the namespace declaration, not at the top of the compilation
        /// unit.
        /// </summary>
        public SyntaxTree CreateTree(IEnumerable<UsingDirectiveSyntax> usings, string name, params MemberDeclarationSyntax[] members)
        {
            return CreateTree(CreateNamespace(usings, name, members));
        }

        public SyntaxTree CreateTree(NamespaceDeclarationSyntax namespaceDeclaration)
        {
            return CreateTree(new[] { namespaceDeclaration });
        }

        public SyntaxTree CreateTree(IEnumerable<NamespaceDeclarationSyntax> namespaces)
        {
            // NormalizeWhitespace inserts the spacing and line breaks that bare SyntaxFactory
            // nodes do not have, so the tree prints as readable source.
            return SyntaxFactory.CompilationUnit()
                .WithMembers(SyntaxFactory.List<MemberDeclarationSyntax>(namespaces))
                .NormalizeWhitespace()
                .SyntaxTree;
        }

        /// <summary>
        /// Uses no usings of its own apart from the System directive that the other overload always
        /// adds.
        /// </summary>
        public NamespaceDeclarationSyntax CreateNamespace(params MemberDeclarationSyntax[] members)
        {
            return CreateNamespace(Enumerable.Empty<UsingDirectiveSyntax>(), "Namespace123", members);
        }

        /// <summary>
        /// Appends "using System;" after the given usings in every case, so a System directive in
        /// usings appears twice.
        /// </summary>
        public NamespaceDeclarationSyntax CreateNamespace(IEnumerable<UsingDirectiveSyntax> usings, string name, params MemberDeclarationSyntax[] members)
        {
            return SyntaxFactory.NamespaceDeclaration(SyntaxFactory.IdentifierName(name))
                .WithUsings(SyntaxFactory.List<UsingDirectiveSyntax>(
                            usings.Concat(new[] { CreateUsingDirective("System") })
                            ))
                .WithMembers(SyntaxFactory.List<MemberDeclarationSyntax>(members));
        }

        /// <summary>
        /// The class gets no modifiers, so at namespace level it is internal by C# default.
        /// </summary>
        public ClassDeclarationSyntax CreateClass(string name, params MemberDeclarationSyntax[] members)
        {
            return SyntaxFactory.ClassDeclaration(name).WithMembers(
                SyntaxFactory.List<MemberDeclarationSyntax>(members)
            );
        }

        /// <summary>
        /// MinimallyQualifiedFormat writes List&lt;int&gt; instead of
        /// System.Collections.Generic.List&lt;int&gt;; this is why every Add method first imports
        /// the namespaces the name relies on.
        /// </summary>
        private string TypeSymbolToMinimalIdentifier(ITypeSymbol propertyType) => propertyType.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);

        /// <summary>
        /// Maps the four AccessKind values to their keyword tokens; the modifier always goes first
        /// on the member because callers add it before any other.
        /// </summary>
        private SyntaxToken AccessKindToSyntaxModifier(AccessKind access)
        {
            switch (access)
            {
                case AccessKind.Internal:
                    return SyntaxFactory.Token(SyntaxKind.InternalKeyword);
                case AccessKind.Private:
                    return SyntaxFactory.Token(SyntaxKind.PrivateKeyword);
                case AccessKind.Protected:
                    return SyntaxFactory.Token(SyntaxKind.ProtectedKeyword);
                case AccessKind.Public:
                    return SyntaxFactory.Token(SyntaxKind.PublicKeyword);
                default:
                    return SyntaxFactory.Token(SyntaxKind.EmptyStatement);
            }
        }

        /// <summary>
        /// Recurses through arrays and generic type arguments: Dictionary&lt;string,
        /// List&lt;Foo&gt;&gt; imports System.Collections.Generic, System and the namespace of Foo,
        /// each only once.
        /// </summary>
        private CompilationUnitSyntax AddUsingIfMissing(CompilationUnitSyntax root, ITypeSymbol type)
        {
            // An array type has no namespace of its own, so only its element type is imported;
            // int[][] reduces to int.
            if (type is IArrayTypeSymbol arrayType)
            {
                root = AddUsingIfMissing(root, arrayType.ElementType);
                return root;
            }

            // Compares the written text of each using's name with the namespace's display string
            // and searches the whole tree, so a using inside a namespace block also counts as
            // present.
            var existingUsing =
                root.DescendantNodes()
                    .OfType<UsingDirectiveSyntax>()
                    .FirstOrDefault(u => u.Name.GetText().ToString() == type.ContainingNamespace.ToDisplayString());

            if (existingUsing == null)
            {
                // New usings are added at the top of the compilation unit.
                existingUsing = SyntaxFactory.UsingDirective(SyntaxFactory.ParseName(type.ContainingNamespace.ToDisplayString()));
                root = root.AddUsings(existingUsing);
            }

            // Type arguments are handled after the outer type, so their usings follow the outer
            // type's using.
            if (type is INamedTypeSymbol namedType && namedType.IsGenericType)
                foreach (var generic in namedType.TypeArguments)
                    root = AddUsingIfMissing(root, generic);

            return root;
        }

        /// <summary>
        /// Matches only the unqualified name, ignoring namespace, containing type and generic
        /// arity; the first match in document order wins.
        /// </summary>
        private ClassDeclarationSyntax GetClassByType(CompilationUnitSyntax root, ITypeSymbol type)
        {
            return root.DescendantNodes().OfType<ClassDeclarationSyntax>().FirstOrDefault(c => c.Identifier.ValueText == type.Name);
        }

        /// <summary>
        /// Chooses the syntax kind from the runtime type of the value: string, char and the numeric
        /// kinds get a literal token from ObjectToLiteral. Any other type returns null, which
        /// callers take as "no initializer".
        /// </summary>
        private LiteralExpressionSyntax ObjectToLiteralExpression(object e)
        {
            SyntaxKind kind;

            if (e is string)
                kind = SyntaxKind.StringLiteralExpression;
            else if (e is char)
                kind = SyntaxKind.CharacterLiteralExpression;
            else if (e.IsIntegerNumber())
                kind = SyntaxKind.NumericLiteralExpression;
            else if (e.IsFloatingNumber())
                kind = SyntaxKind.NumericLiteralExpression;
            else if (e is bool b)
            {
                // true and false are keyword literals with no literal token, so they are built
                // here and never reach ObjectToLiteral.
                if (b)
                    return SyntaxFactory.LiteralExpression(SyntaxKind.TrueLiteralExpression);

                return SyntaxFactory.LiteralExpression(SyntaxKind.FalseLiteralExpression);
            }
            else
                return null;

            return SyntaxFactory.LiteralExpression(kind, ObjectToLiteral(e));
        }

        /// <summary>
        /// Matches the exact runtime type and returns a default token when no branch matches.
        /// short, byte, sbyte and ushort have no Literal overload of their own and go through the
        /// int overload, so (short)7 is written as plain 7, which C# still assigns to a short
        /// property as a constant conversion.
        /// </summary>
        private SyntaxToken ObjectToLiteral(object e)
        {
            Type type = e.GetType();

            if (type == typeof(short))
                return SyntaxFactory.Literal(Convert.ToInt16(e));
            if (type == typeof(int))
                return SyntaxFactory.Literal(Convert.ToInt32(e));
            if (type == typeof(long))
                return SyntaxFactory.Literal(Convert.ToInt64(e));
            // Literal(string) writes a quoted and escaped C# string, so quotes and backslashes in
            // the value stay intact in the output.
            if (type == typeof(string))
                return SyntaxFactory.Literal(e as string);
            if (type == typeof(byte))
                return SyntaxFactory.Literal(Convert.ToByte(e));
            if (type == typeof(float))
                return SyntaxFactory.Literal(Convert.ToSingle(e));
            if (type == typeof(char))
                return SyntaxFactory.Literal(Convert.ToChar(e));
            if (type == typeof(decimal))
                return SyntaxFactory.Literal(Convert.ToDecimal(e));
            if (type == typeof(double))
                return SyntaxFactory.Literal(Convert.ToDouble(e));
            if (type == typeof(sbyte))
                return SyntaxFactory.Literal(Convert.ToSByte(e));
            if (type == typeof(ushort))
                return SyntaxFactory.Literal(Convert.ToUInt16(e));
            if (type == typeof(uint))
                return SyntaxFactory.Literal(Convert.ToUInt32(e));
            if (type == typeof(ulong))
                return SyntaxFactory.Literal(Convert.ToUInt64(e));
            return default(SyntaxToken);
        }
    }
}
