/*
 * Builds C# syntax trees with Roslyn SyntaxFactory and writes generated members and statements
 * into existing compilation units for DotVVM tooling. The public Add* methods share one path: they
 * first add any missing using directives for the types involved, then build a declaration with the
 * Create* helpers, then insert it into the named class through AddMemberToClass, which rejects
 * duplicates and can run the workspace formatter. Type names are emitted in minimally qualified
 * form, so the using directives must be added first for the output to resolve. Every syntax node
 * is immutable, so each step returns a new root and callers must keep the returned value.
 * CreateTree and CreateNamespace assemble new standalone files whose parse options match an
 * existing C# compilation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Formatting;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating
{
    /// <summary>
    /// Has no fields and keeps no state between calls, so each result depends only on the arguments
    /// passed in.
    /// </summary>
    public class RoslynCodeGenerator : ICodeGenerator, ISyntaxGenerator
    {
        /// <summary>
        /// Appends a markup-control registration statement to the end of an existing method body
        /// and returns the formatted root. The method's declaration must sit in the tree passed as
        /// root, because the body is swapped by node identity. The method must also have a block
        /// body.
        /// </summary>
        public CompilationUnitSyntax AddMarkupWithCodeRegistrationStatement(
            Workspace workspace,
            CompilationUnitSyntax root,
            IMethodSymbol method,
            string controlPrefix,
            string controlName,
            string controlWebPath)
        {
            // Throws SyntaxNotFoundException when the symbol has no method declaration syntax to
            // edit.
            MethodDeclarationSyntax methodDeclaration = EnsureMethodDeclarationSyntax(method);

            // The first parameter is taken as the receiver of the generated call. A method with no
            // parameters throws SyntaxNotFoundException, named by the method's display string.
            string parameterName = EnsureFirstMethodParameterName(methodDeclaration, method.ToDisplayString());

            // Builds "<param>.Markup.AddMarkupControl("prefix", "name", "path")". The three
            // strings become string literals, so they are escaped and never parsed as code. For
            // example, a first parameter named config with the values "cc", "Box" and
            // "Box.dotcontrol" gives config.Markup.AddMarkupControl("cc", "Box",
            // "Box.dotcontrol").
            InvocationExpressionSyntax methodCall = CreateMethodCallWithStringLiterals(
                                                        "AddMarkupControl",
                                                        new[] { controlPrefix, controlName, controlWebPath },
                                                        new[] { parameterName, "Markup", });

            // The new statement goes after all existing statements in the body.
            var newBody = methodDeclaration.Body
                .AddStatements(
                    SyntaxFactory.ExpressionStatement(methodCall)
                );

            // ReplaceNode locates the old body by reference, which is why the body must come from
            // this same root.
            root = root.ReplaceNode(methodDeclaration.Body, newBody);

            // Formats the whole compilation unit so the generated statement picks up indentation
            // and spacing from the workspace options.
            return (CompilationUnitSyntax)Formatter.Format(root, workspace);
        }

        /// <summary>
        /// Adds a CLR property wrapper and its static DotvvmProperty registration field to the
        /// class named controlName. Neither insertion is formatted, so the caller has to format the
        /// result. A member with the same identity already in the class makes AddMemberToClass
        /// throw.
        /// </summary>
        public CompilationUnitSyntax AddDotvvmProperty(Workspace workspace, CompilationUnitSyntax root, string controlName, string propertyName, ITypeSymbol propertyType)
        {
            // Both nodes are built before any change to the root, so a failure while building
            // leaves nothing half inserted.
            var (propertyDeclaration, fieldDeclaration) = CreateDotvvmPropertyAndField(propertyType, controlName, propertyName);
            // Only the property type needs a using. The DotvvmProperty identifier is emitted as
            // written.
            root = AddUsingIfMissing(root, propertyType);
            // The property is inserted before the field, so the field ends up after the property
            // in the class.
            root = AddMemberToClass(workspace, root, controlName, propertyDeclaration, false);
            root = AddMemberToClass(workspace, root, controlName, fieldDeclaration, false);

            return root;
        }

        /// <summary>
        /// Returns a pair; for propertyName "Text" the property is "public T Text { get { return
        /// GetValue&lt;T&gt;(TextProperty); } set { SetValue(TextProperty, value); } }". The field
        /// is "public readonly static DotvvmProperty TextProperty = DotvvmProperty.Register&lt;T,
        /// Control&gt;(c =&gt; c.Text, default(T));", where T is the minimal type name.
        /// </summary>
        public (PropertyDeclarationSyntax, FieldDeclarationSyntax) CreateDotvvmPropertyAndField(ITypeSymbol propertyType, string controlName, string propertyName)
        {
            // The field name is the property name with "Property" appended, and both accessor
            // calls refer to it by that name.
            var fieldName = propertyName + "Property";

            // The modifiers come out as public, then readonly, then static, which is the order the
            // field overload of CreateField adds them in.
            var field = CreateField(
                SyntaxFactory.IdentifierName("DotvvmProperty"),
                fieldName, AccessKind.Public, true, true,
                CreateDotvvmPropertyRegistration(controlName, propertyName, propertyType));

            // Passing a set expression makes the custom-accessor overload emit a setter. The
            // getter call carries propertyType as its generic type argument.
            var property = CreateProperty(
                propertyType, propertyName,
                CreateMethodCall("GetValue", fieldName, propertyType),
                AccessKind.Public,
                CreateMethodCall("SetValue", new[] { fieldName, "value" }, null));

            return (property, field);
        }

        /// <summary>
        /// Adds an auto-property with an initializer built from initialValue, for example "internal
        /// int Count { get; set; } = 5;". When isReadonly is true, the setter is left out.
        /// </summary>
        public CompilationUnitSyntax AddPropertyWithDefaultValue(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType, ITypeSymbol propertyType, string propertyName, object initialValue, bool formatOutput = true, AccessKind access = AccessKind.Internal, bool isReadonly = false)
        {
            root = AddUsingIfMissing(root, propertyType);
            // ObjectToLiteralExpression supports only strings, chars, numbers and bools. Any other
            // value leaves the initializer as a missing identifier token. The explicit semicolon
            // is required because a property initializer must end with one.
            var property = CreateProperty(propertyType, propertyName, access, false, isReadonly).WithInitializer(
                SyntaxFactory.EqualsValueClause(ObjectToLiteralExpression(initialValue) ?? (ExpressionSyntax)SyntaxFactory.IdentifierName(SyntaxFactory.MissingToken(SyntaxKind.IdentifierToken)))).WithSemicolonToken(
                SyntaxFactory.Token(SyntaxKind.SemicolonToken));

            root = AddMemberToClass(workspace, root, classType, property, formatOutput);

            return root;
        }

        /// <summary>
        /// Adds a property, optionally backed by a field, to the class. With a backing field, the
        /// property is given explicit get and set bodies that read and assign that field.
        /// </summary>
        public CompilationUnitSyntax AddProperty(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType, ITypeSymbol propertyType, string propertyName, bool formatOutput = true, AccessKind access = AccessKind.Internal, bool withBackingField = false, bool isReadonly = false)
        {
            root = AddUsingIfMissing(root, propertyType);
            var backingField = "";
            // The field is inserted before the property, and it gets the same access modifier as
            // the property.
            if (withBackingField)
            {
                // The field name is an underscore followed by propertyName.ToSnakeCase(). The
                // property accessors then refer to this exact name.
                backingField = "_" + propertyName.ToSnakeCase();
                root = AddUsingIfMissing(root, propertyType);
                var field = CreateField(propertyType, backingField, access, false, false);
                root = AddMemberToClass(workspace, root, classType, field);
            }

            // Without a backing field, withCustomAccessors is false, so fieldName is ignored and
            // an auto-property is produced.
            var property = CreateProperty(propertyType, propertyName, access, withBackingField, isReadonly,
                fieldName: backingField);
            root = AddMemberToClass(workspace, root, classType, property);

            return root;
        }

        /// <summary>
        /// Adds a field declaration, with no initializer, to the named class after making sure the
        /// field type's namespace is imported.
        /// </summary>
        public CompilationUnitSyntax AddField(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType, ITypeSymbol fieldType, string fieldName, bool formatOutput = true, AccessKind access = AccessKind.Internal, bool isStatic = false, bool isReadonly = false)
        {
            root = AddUsingIfMissing(root, fieldType);
            FieldDeclarationSyntax field = CreateField(fieldType, fieldName, access, isStatic, isReadonly);
            root = AddMemberToClass(workspace, root, classType, field);

            return root;
        }

        /// <summary>
        /// Adds a method stub whose body throws NotImplementedException. arguments maps parameter
        /// names to their types. When arguments is null or empty, the method has no parameters.
        /// </summary>
        public CompilationUnitSyntax AddMethod(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType, ITypeSymbol returnType, string methodName, bool formatOutput = true, AccessKind access = AccessKind.Internal, bool isStatic = false, Dictionary<string, ITypeSymbol> arguments = null)
        {
            root = AddUsingIfMissing(root, returnType);

            var method =
                CreateMethod(returnType, methodName, access, isStatic, arguments);

            root = AddMemberToClass(workspace, root, classType, method);

            return root;
        }

        /// <summary>
        /// Adds a property initialized with a collection initializer built from defaultValues, for
        /// example "internal List&lt;int&gt; Items { get; set; } = new List&lt;int&gt;{1, 2};" for
        /// the values [1, 2].
        /// </summary>
        public CompilationUnitSyntax AddListProperty<T>(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType, ITypeSymbol propertyType, string listName, bool formatOutput = true, AccessKind access = AccessKind.Internal, bool isStatic = false, IEnumerable<T> defaultValues = null)
        {
            // The check runs before any change to the root, so an unsupported T throws
            // ArgumentException with the tree untouched.
            if (!typeof(T).IsValueType && typeof(T) != typeof(string))
                throw new ArgumentException("defaultValues can consist only from value types");
            root = AddUsingIfMissing(root, propertyType);
            var property = CreateProperty(propertyType, listName, access);
            // The created type is propertyType itself, so propertyType has to be a concrete
            // collection type with an Add method for the initializer to compile. Values that have
            // no literal form are dropped by the Where filter rather than failing.
            var expr =
                SyntaxFactory.ObjectCreationExpression(SyntaxFactory.IdentifierName(TypeSymbolToMinimalIdentifier(propertyType)))
                    .WithInitializer(
                        SyntaxFactory.InitializerExpression(
                            SyntaxKind.CollectionInitializerExpression,
                            SyntaxFactory.SeparatedList<ExpressionSyntax>(
                                (defaultValues ?? Enumerable.Empty<T>()).Select(o => ObjectToLiteralExpression(o)).Where(e => e != null).ToList<ExpressionSyntax>())));
            // The initializer is attached to the auto-property that CreateProperty returns, which
            // has both get and set accessors.
            property = property.WithInitializer(SyntaxFactory.EqualsValueClause(expr));
            // The trailing semicolon is required after a property initializer.
            property = property.WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken));

            root = AddMemberToClass(workspace, root, classType, property);

            return root;
        }

        /// <summary>
        /// Builds a method stub with the given return type, access and parameters. The body always
        /// throws NotImplementedException, so generated code compiles before it is filled in.
        /// </summary>
        public MethodDeclarationSyntax CreateMethod(ITypeSymbol returns, string name, AccessKind access, bool isStatic, Dictionary<string, ITypeSymbol> arguments)
        {
            var method = SyntaxFactory.MethodDeclaration(
                SyntaxFactory.IdentifierName(TypeSymbolToMinimalIdentifier(returns)),
                SyntaxFactory.Identifier(name));

            // add modifiers to method declaration
            method = method.AddModifiers(AccessKindToSyntaxModifier(access));
            // Modifiers come out in the order access, then static.
            if (isStatic)
                method = method.AddModifiers(SyntaxFactory.Token(SyntaxKind.StaticKeyword));

            // add parameters to method declaration
            if (arguments?.Count > 0)
                method = method
                    .WithParameterList(SyntaxFactory.ParameterList(
                        SyntaxFactory.SeparatedList<ParameterSyntax>(arguments.Select(a =>
                                SyntaxFactory.Parameter(SyntaxFactory.Identifier(a.Key))
                                    .WithType(SyntaxFactory.IdentifierName(TypeSymbolToMinimalIdentifier(a.Value)))),
                            Enumerable.Repeat(SyntaxFactory.Token(SyntaxKind.CommaToken), arguments.Count - 1)
                        )
                    ));

            // method body throwing exception
            method = method.WithBody(
                SyntaxFactory.Block(
                    SyntaxFactory.ThrowStatement(
                        SyntaxFactory.ObjectCreationExpression(
                            SyntaxFactory.ParseTypeName("System.NotImplementedException")).WithArgumentList(
                                SyntaxFactory.ArgumentList()))));

            return method;
        }

        /// <summary>
        /// Builds a void method that has no modifiers and whose body holds the given statements in
        /// order. With no statements, the body is an empty block.
        /// </summary>
        public MethodDeclarationSyntax CreateMethod(string name, params StatementSyntax[] statements) =>
            SyntaxFactory.MethodDeclaration(
                    SyntaxFactory.PredefinedType(
                        SyntaxFactory.Token(SyntaxKind.VoidKeyword)),
                    SyntaxFactory.Identifier(name)
                ).WithBody(SyntaxFactory.Block(statements));

        /// <summary>
        /// Converts the type symbol to its minimally qualified name, then delegates to the
        /// TypeSyntax overload. The caller is responsible for the matching using directive.
        /// </summary>
        public FieldDeclarationSyntax CreateField(ITypeSymbol type, string name, AccessKind access, bool isStatic, bool isReadonly, ExpressionSyntax initialisationExpression = null)
        {
            var qualifiedType = SyntaxFactory.IdentifierName(TypeSymbolToMinimalIdentifier(type));
            return CreateField(qualifiedType, name, access, isStatic, isReadonly, initialisationExpression);
        }

        /// <summary>
        /// Builds a get-only property declaration with no modifiers, typed by the parameter's
        /// display string. When the parameter has no type, the property is typed object.
        /// </summary>
        public PropertyDeclarationSyntax CreateProperty(BindingLocalParameter parameter)
        {
            return SyntaxFactory
                .PropertyDeclaration(SyntaxFactory.ParseTypeName(parameter.Type?.ToDisplayString() ?? "object"), parameter.Name)
                .WithAccessorList(
                    SyntaxFactory.AccessorList(
                        SyntaxFactory.Token(SyntaxKind.OpenBraceToken),
                        SyntaxFactory.SingletonList(
                            SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)),
                        SyntaxFactory.Token(SyntaxKind.CloseBraceToken)));
        }

        /// <summary>
        /// Uses the pair's key as the property name and its value as the type text, which is parsed
        /// as C#. A null value falls back to object.
        /// </summary>
        public PropertyDeclarationSyntax CreateProperty(KeyValuePair<string, string> pair)
        {
            return SyntaxFactory
                                   .PropertyDeclaration(
                                       SyntaxFactory.ParseTypeName(pair.Value ?? "object"),
                                       pair.Key)
                                   .WithAccessorList(
                                       SyntaxFactory.AccessorList(
                                           SyntaxFactory.Token(SyntaxKind.OpenBraceToken),
                                           SyntaxFactory.SingletonList(SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)),
                                           SyntaxFactory.Token(SyntaxKind.CloseBraceToken)));
        }

        /// <summary>
        /// A property whose getter returns customGetExpression. When customSetExpression is null,
        /// the property is read-only. Otherwise the setter runs that expression as a statement.
        /// </summary>
        public PropertyDeclarationSyntax CreateProperty(ITypeSymbol propertyType, string propertyName, ExpressionSyntax customGetExpression, AccessKind access = AccessKind.Internal, ExpressionSyntax customSetExpression = null)
        {
            return CreateProperty(propertyType, propertyName, access, true, customSetExpression == null, customGetExpression: customGetExpression, customSetExpression: customSetExpression);
        }

        /// <summary>
        /// Central property builder. When withCustomAccessors is false, it emits "{ get; set; }",
        /// or "{ get; }" when isReadonly is true. When withCustomAccessors is true, it emits
        /// block-bodied accessors built from the given expressions or from fieldName.
        /// </summary>
        public PropertyDeclarationSyntax CreateProperty(ITypeSymbol propertyType, string propertyName, AccessKind access = AccessKind.Internal, bool withCustomAccessors = false, bool isReadonly = false, string fieldName = null, ExpressionSyntax customGetExpression = null, ExpressionSyntax customSetExpression = null)
        {
            var property = SyntaxFactory.PropertyDeclaration(
                    SyntaxFactory.ParseTypeName(TypeSymbolToMinimalIdentifier(propertyType)), propertyName)
                .AddModifiers(AccessKindToSyntaxModifier(access));
            if (withCustomAccessors)
            {

                // When no get expression is given, the getter returns the field named fieldName,
                // so fieldName must be set in that case.
                customGetExpression = customGetExpression ?? SyntaxFactory.IdentifierName(fieldName);
                // The default setter assigns the implicit value parameter to fieldName.
                customSetExpression = customSetExpression ??
                                      SyntaxFactory.AssignmentExpression(
                                          SyntaxKind.SimpleAssignmentExpression,
                                          SyntaxFactory.IdentifierName(fieldName),
                                          SyntaxFactory.IdentifierName("value"));
                property = property.AddAccessorListAccessors(
                    SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)
                        .WithBody(
                            SyntaxFactory.Block(
                                SyntaxFactory.List(
                                    new StatementSyntax[]
                                    {
                                        SyntaxFactory.ReturnStatement(customGetExpression)
                                    }
                                ))
                        )
                );
                // The setter block is added only when the property is not read-only. Without that
                // check, isReadonly would have no effect on custom accessors.
                if (!isReadonly)
                {
                    property = property.AddAccessorListAccessors(SyntaxFactory.AccessorDeclaration(
                                                                             SyntaxKind.SetAccessorDeclaration,
                                                                             SyntaxFactory.Block(
                                                                                 SyntaxFactory.List(
                                                                                     new StatementSyntax[]
                                                                                     {
                                                                                         SyntaxFactory
                                                                                             .ExpressionStatement(
                                                                                                 customSetExpression)
                                                                                     }
                                                                                 )))
                    );
                }
            }
            else
            {
                // Auto-accessors take a semicolon instead of a body, which is what makes this an
                // auto-property.
                property = property.AddAccessorListAccessors(SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)
                    .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken)));
                if (!isReadonly)
                    property = property.AddAccessorListAccessors(SyntaxFactory.AccessorDeclaration(SyntaxKind.SetAccessorDeclaration)
                        .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken)));
            }

            return property;
        }
        /// <summary>
        /// Matches the class by the symbol's simple Name only, so the containing namespace and any
        /// outer types play no part in the match.
        /// </summary>
        public CompilationUnitSyntax AddMemberToClass(Workspace workspace, CompilationUnitSyntax root, ITypeSymbol classType, MemberDeclarationSyntax memberDeclaration, bool formatOutput = true)
        {
            return AddMemberToClass(workspace, root, classType.Name, memberDeclaration, formatOutput);
        }

        /// <summary>
        /// Builds "target.name", where target is a plain identifier.
        /// </summary>
        public ExpressionSyntax CreateSimpleMemberAccess(SimpleNameSyntax name, string targetName)
        {
            return SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression,
                SyntaxFactory.IdentifierName(targetName),
                name);
        }

        /// <summary>
        /// With an expected type, the declaration uses the symbol's default display string, which
        /// is usually fully qualified. Without one, it falls back to var.
        /// </summary>
        public LocalDeclarationStatementSyntax CreateLocalVariableDeclaration(string name, ExpressionSyntax value, ITypeSymbol expectedType = null)
        {
            return CreateLocalVariableDeclaration(name, value, expectedType == null ? null : SyntaxFactory.ParseTypeName(expectedType.ToDisplayString()));
        }

        /// <summary>
        /// Builds a single-variable statement such as "var x = value;" or "T x = value;". A null
        /// TypeSyntax means var is used.
        /// </summary>
        public LocalDeclarationStatementSyntax CreateLocalVariableDeclaration(string name, ExpressionSyntax value, TypeSyntax expectedType)
        {
            return SyntaxFactory.LocalDeclarationStatement(
                                    SyntaxFactory.VariableDeclaration(expectedType ?? SyntaxFactory.IdentifierName("var"))
                                        .WithVariables(
                                            SyntaxFactory.SeparatedList<VariableDeclaratorSyntax>(
                                                new SyntaxNodeOrToken[] {
                                                    SyntaxFactory.VariableDeclarator(name)
                                                        .WithInitializer(
                                                            SyntaxFactory.EqualsValueClause(value)
                                                        )
                                                }
                                            )
                                        ));
        }

        /// <summary>
        /// Lazily yields one declaration per expression, named baseName_0, baseName_1 and so on, in
        /// input order. Every new enumeration starts numbering again at 0.
        /// </summary>
        public IEnumerable<StatementSyntax> ExpressionsToVariableDeclarations(IEnumerable<ExpressionSyntax> expressions, string baseName, ITypeSymbol type)
        {
            int numericId = 0;
            foreach (var expression in expressions)
            {
                // A null type makes each declaration use var.
                yield return CreateLocalVariableDeclaration(string.Format("{0}_{1}", baseName, numericId), expression, type);
                Interlocked.Increment(ref numericId);
            }

        }

        /// <summary>
        /// A null alias gives "using N;". Any other alias gives "using alias = N;".
        /// NormalizeWhitespace inserts the space after the using keyword.
        /// </summary>
        public UsingDirectiveSyntax CreateUsingDirective(string alias, NameSyntax name)
        {
            if (alias == null)
                return SyntaxFactory.UsingDirective(name).NormalizeWhitespace();
            return SyntaxFactory.UsingDirective(SyntaxFactory.NameEquals(alias), name).NormalizeWhitespace();
        }

        /// <summary>
        /// consumeFullText makes the whole string parse as one name, so trailing text is not
        /// silently ignored.
        /// </summary>
        public UsingDirectiveSyntax CreateUsingDirective(string @namespace) =>
            CreateUsingDirective(null, SyntaxFactory.ParseName(@namespace, consumeFullText: true));

        /// <summary>
        /// Emits an aliased directive only when the import reports an alias, and a plain one
        /// otherwise.
        /// </summary>
        public UsingDirectiveSyntax CreateUsingDirective(NamespaceImport namespaceImport) =>
            namespaceImport.HasAlias
                ? CreateUsingDirective(namespaceImport.Alias, SyntaxFactory.ParseName(namespaceImport.Namespace, consumeFullText: true))
                : CreateUsingDirective(namespaceImport.Namespace);


        /// <summary>
        /// Wraps the members in a single namespace carrying the given usings, plus System, then
        /// builds the tree.
        /// </summary>
        public SyntaxTree CreateTree(Compilation compilation, IEnumerable<UsingDirectiveSyntax> usings, string name, params MemberDeclarationSyntax[] members)
        {
            return CreateTree(
                compilation,
                CreateNamespace(usings: usings, name: name, members: members)
            );
        }

        public SyntaxTree CreateTree(Compilation compilation, NamespaceDeclarationSyntax namespaceDeclaration)
        {
            return CreateTree(compilation, new[] { namespaceDeclaration });
        }

        public SyntaxTree CreateTree(Compilation compilation, IEnumerable<NamespaceDeclarationSyntax> namespaces)
        {
            // Only C# compilations are accepted. Any other language throws, naming that language.
            var csharpCompilation = compilation.As<CSharpCompilation>() ?? throw new Exception($"Syntax tree cannot be created for project language {compilation.Language}.");
            CompilationUnitSyntax root = SyntaxFactory.CompilationUnit()
                .WithMembers(SyntaxFactory.List<MemberDeclarationSyntax>(namespaces))
                .NormalizeWhitespace();

            // For C# 8 or later, the file starts with "#nullable enable", so the generated code is
            // analysed with nullable annotations on.
            if (csharpCompilation.LanguageVersion >= Microsoft.CodeAnalysis.CSharp.LanguageVersion.CSharp8)
                root = root.WithLeadingTrivia(SyntaxFactory.Trivia(SyntaxFactory.NullableDirectiveTrivia(SyntaxFactory.Token(SyntaxKind.EnableKeyword).WithLeadingTrivia(SyntaxFactory.Space), true)));

            // Collects the parse feature flags from every existing tree in the compilation, with
            // duplicates removed, so the new tree parses under the same features and language
            // version as the project.
            var allFeatures = csharpCompilation.SyntaxTrees.SelectMany(t => t.Options.Features.AsEnumerable()).Distinct();
            var parseOptions = CSharpParseOptions.Default.WithLanguageVersion(csharpCompilation.LanguageVersion).WithFeatures(allFeatures);

            // Attaches the options to the existing root, so the tree is not reparsed from text.
            return root.SyntaxTree.WithRootAndOptions(root, parseOptions);
        }

        /// <summary>
        /// Uses the fixed namespace name Namespace123 and no extra usings, so the namespace imports
        /// only System.
        /// </summary>
        public NamespaceDeclarationSyntax CreateNamespace(params MemberDeclarationSyntax[] members) =>
            CreateNamespace(Enumerable.Empty<UsingDirectiveSyntax>(), "Namespace123", members);

        /// <summary>
        /// Appends using System after the caller's usings. When the caller already supplies System,
        /// the directive appears twice.
        /// </summary>
        public NamespaceDeclarationSyntax CreateNamespace(IEnumerable<UsingDirectiveSyntax> usings, string name, params MemberDeclarationSyntax[] members)
        {
            return SyntaxFactory.NamespaceDeclaration(SyntaxFactory.IdentifierName(name))
                .WithUsings(
                    SyntaxFactory.List<UsingDirectiveSyntax>(
                        usings.Concat(new[]
                        {
                            CreateUsingDirective("System")
                        })))
                .WithMembers(
                    SyntaxFactory.List<MemberDeclarationSyntax>(
                        members));
        }

        /// <summary>
        /// Builds a class with no modifiers and no base list whose members are the given ones in
        /// the given order.
        /// </summary>
        public ClassDeclarationSyntax CreateClass(string name, params MemberDeclarationSyntax[] members) =>
            SyntaxFactory.ClassDeclaration(name)
                .WithMembers(
                    SyntaxFactory.List<MemberDeclarationSyntax>(members));

        /// <summary>
        /// Writes the base type by its minimally qualified name, which assumes the type's namespace
        /// is imported.
        /// </summary>
        public ClassDeclarationSyntax CreateClass(string name, ITypeSymbol baseType, params MemberDeclarationSyntax[] members) =>
            SyntaxFactory.ClassDeclaration(name)
               .WithBaseList(
                    SyntaxFactory.BaseList(
                        SyntaxFactory.SingletonSeparatedList<BaseTypeSyntax>(
                            SyntaxFactory.SimpleBaseType(
                                SyntaxFactory.IdentifierName(
                                    SyntaxFactory.Identifier(TypeSymbolToMinimalIdentifier(baseType)))))))
                .WithMembers(
                    SyntaxFactory.List<MemberDeclarationSyntax>(members));

        /// <summary>
        /// Builds the expression default(void).
        /// </summary>
        public ExpressionSyntax CreateVoidDefault() =>
            SyntaxFactory.DefaultExpression(
                SyntaxFactory.PredefinedType(
                        SyntaxFactory.Token(SyntaxKind.VoidKeyword)));

        /// <summary>
        /// Returns the identifier of the first parameter. A missing declaration, a missing
        /// parameter list or no parameters all throw SyntaxNotFoundException.
        /// </summary>
        private string EnsureFirstMethodParameterName(MethodDeclarationSyntax methodDeclarationSx, string methodName) =>
            methodDeclarationSx?.ParameterList?.Parameters.FirstOrDefault()?.Identifier.Text
                ?? throw new SyntaxNotFoundException($"First parameter of {methodName} method");

        /// <summary>
        /// Takes only the first declaring reference, so for a partial method only one of its parts
        /// is considered. When the cast to MethodDeclarationSyntax yields null,
        /// SyntaxNotFoundException is thrown.
        /// </summary>
        private MethodDeclarationSyntax EnsureMethodDeclarationSyntax(IMethodSymbol method)
            => method.DeclaringSyntaxReferences.FirstOrDefault().GetSyntax().As<MethodDeclarationSyntax>()
                ?? throw new SyntaxNotFoundException($"Declaration of {method} method");


        /// <summary>
        /// Builds a field with one declarator and an optional initializer. Modifiers come out as
        /// access, then readonly, then static.
        /// </summary>
        internal FieldDeclarationSyntax CreateField(TypeSyntax typeSyntax, string name, AccessKind access, bool isStatic, bool isReadonly, ExpressionSyntax initialisationExpression = null)
        {
            var variable = SyntaxFactory.VariableDeclarator(name);

            if (initialisationExpression != null)
                variable = variable.WithInitializer(SyntaxFactory.EqualsValueClause(initialisationExpression));

            var decl = SyntaxFactory.FieldDeclaration(
                    SyntaxFactory.VariableDeclaration(typeSyntax, SyntaxFactory.SeparatedList(new[] { variable })))
                .AddModifiers(AccessKindToSyntaxModifier(access));
            // readonly is added before static, so a field that is both reads "public readonly
            // static".
            if (isReadonly) decl = decl.AddModifiers(SyntaxFactory.Token(SyntaxKind.ReadOnlyKeyword));
            if (isStatic) decl = decl.AddModifiers(SyntaxFactory.Token(SyntaxKind.StaticKeyword));

            return decl;
        }

        /// <summary>
        /// Builds "DotvvmProperty.Register&lt;T, Control&gt;(c =&gt; c.Prop, default(T))". The
        /// lambda selects the CLR property and the second argument supplies default(T) as the
        /// default value.
        /// </summary>
        private InvocationExpressionSyntax CreateDotvvmPropertyRegistration(string controlName, string propertyName, ITypeSymbol propertyType)
        {
            return SyntaxFactory
                .InvocationExpression(
                    SyntaxFactory.MemberAccessExpression(
                        SyntaxKind.SimpleMemberAccessExpression,
                        SyntaxFactory.IdentifierName("DotvvmProperty"),
                        SyntaxFactory.GenericName(
                            SyntaxFactory.Identifier("Register")).WithTypeArgumentList(
                            SyntaxFactory.TypeArgumentList(
                                SyntaxFactory.SeparatedList<TypeSyntax>(new SyntaxNodeOrToken[]{
                                    SyntaxFactory.IdentifierName(SyntaxFactory.Identifier(TypeSymbolToMinimalIdentifier(propertyType))),
                                        SyntaxFactory.Token(SyntaxKind.CommaToken),
                                        SyntaxFactory.IdentifierName(controlName)
                                    }))))
                )
                .WithArgumentList(
                    SyntaxFactory.ArgumentList(
                        SyntaxFactory.SeparatedList<ArgumentSyntax>(
                            new SyntaxNodeOrToken[] {
                                SyntaxFactory
                                    .Argument(
                                        SyntaxFactory
                                            .SimpleLambdaExpression(
                                                SyntaxFactory.Parameter(SyntaxFactory.Identifier("c")),
                                                SyntaxFactory.MemberAccessExpression(
                                                    SyntaxKind.SimpleMemberAccessExpression,
                                                    SyntaxFactory.IdentifierName("c"),
                                                    SyntaxFactory.IdentifierName(propertyName)))),
                                    SyntaxFactory.Token(SyntaxKind.CommaToken),
                                    SyntaxFactory.Argument(
                                        SyntaxFactory.DefaultExpression(
                                            SyntaxFactory.IdentifierName(TypeSymbolToMinimalIdentifier(propertyType))))
                            }
                         )
                     )
                 );
        }

        /// <summary>
        /// Creates a call of the given method, optionally with a type argument and accessed through a chain of members.
        /// </summary>
        /// <param name="accessedFromMembers">Members from which was called the method - for example: c.GetBinding({param}) - accessedFromMembers = {property}.</param>
        /// <returns>InvocationExpressionSyntax for method</returns>
        public ExpressionSyntax CreateMethodCall(string methodName, string methodArgumanName = null, ITypeSymbol typeArgument = null, string[] accessedFromMembers = null) =>
            CreateMethodCall(methodName, new[] { methodArgumanName }, typeArgument, accessedFromMembers);
        
        /// <summary>
        /// Builds a call such as c.GetBinding(p) from methodName "GetBinding", argument names ["p"]
        /// and accessedFromMembers ["c"]. When typeArgument is set, the name becomes generic, as in
        /// GetValue&lt;int&gt;(x).
        /// </summary>
        public ExpressionSyntax CreateMethodCall(string methodName, string[] methodArgumanNames = null, ITypeSymbol typeArgument = null, string[] accessedFromMembers = null)
        {
            // Each argument string is parsed as a C# expression, so it can be an identifier such
            // as value, a member path or any other expression text.
            var arguments = (methodArgumanNames ?? new string[0]).Select(a => SyntaxFactory.Argument(SyntaxFactory.ParseExpression(a))).ToList();
            SimpleNameSyntax name = SyntaxFactory.IdentifierName(methodName);
            // A type argument turns the simple name into a generic name with exactly one type
            // argument, written in its minimal form.
            if (typeArgument != null)
                name =
                    SyntaxFactory.GenericName(SyntaxFactory.Identifier(methodName))
                        .WithTypeArgumentList(
                            SyntaxFactory.TypeArgumentList(
                                SyntaxFactory.SingletonSeparatedList<TypeSyntax>(
                                    SyntaxFactory.IdentifierName(TypeSymbolToMinimalIdentifier(typeArgument)))));

            ExpressionSyntax accessExpression = name;
            // The member chain is added only when at least one member is given, because
            // CreateMemberAccess needs a non-empty array.
            if ((accessedFromMembers?.Length ?? 0) > 0)
                accessExpression = CreateMemberAccess(accessedFromMembers, name);

            InvocationExpressionSyntax method = SyntaxFactory.InvocationExpression(accessExpression);
            // When there are no arguments, the invocation keeps the empty argument list that
            // SyntaxFactory gives it by default.
            if (arguments.Count > 0)
                method =
                    method.WithArgumentList(
                        SyntaxFactory.ArgumentList(
                            SyntaxFactory.SeparatedList<ArgumentSyntax>(arguments)));

            return method;
        }

        /// <summary>
        /// Folds the names from left to right into a dotted access ending in finalMember. For
        /// example, ["a", "b"] with M gives a.b.M. The array must hold at least one name, because
        /// the first name is read by index.
        /// </summary>
        public ExpressionSyntax CreateMemberAccess(string[] accessedFromMembers, SimpleNameSyntax finalMember)
        {
            var accessedFromExpressions = accessedFromMembers.Select(n => SyntaxFactory.IdentifierName(n)).ToList<SimpleNameSyntax>();
            // The first name is used as the seed, and the rest, followed by finalMember, are
            // chained onto it.
            var start = accessedFromExpressions[0];
            accessedFromExpressions.RemoveAt(0);
            accessedFromExpressions.Add(finalMember);
            return
                accessedFromExpressions.Aggregate(
                    (ExpressionSyntax)start,
                    (expression, name) => SyntaxFactory.MemberAccessExpression(
                        SyntaxKind.SimpleMemberAccessExpression,
                        expression,
                        name)
                );
        }

        /// <summary>
        /// Builds "new T[] { ... }" with the size left out, so the array length comes from the
        /// initializer count.
        /// </summary>
        public ExpressionSyntax CreateArrayInitializer(TypeSyntax arrayItemType, ExpressionSyntax[] Initializers)
        {
            var arrayCreation = SyntaxFactory.ArrayCreationExpression(
												SyntaxFactory.ArrayType(arrayItemType)
												.WithRankSpecifiers(
													SyntaxFactory.SingletonList(
														SyntaxFactory.ArrayRankSpecifier(
															SyntaxFactory.SingletonSeparatedList<ExpressionSyntax>(
																SyntaxFactory.OmittedArraySizeExpression())))),
                                                SyntaxFactory.InitializerExpression(
                                                    SyntaxKind.ArrayInitializerExpression,
                                                    SyntaxFactory.SeparatedList(Initializers)
													));

            return arrayCreation;
        }

        /// <summary>
        /// Inserts the member at the end of the first class whose identifier matches, searching
        /// every class in the root. That search includes nested classes.
        /// </summary>
        private CompilationUnitSyntax AddMemberToClass(Workspace workspace, CompilationUnitSyntax root, string classTypeName, MemberDeclarationSyntax memberDeclaration, bool formatOutput = true)
        {
            // When no class matches, the member is not added, and the root is returned after
            // optional formatting.
            ClassDeclarationSyntax classDeclaration = GetClassByType(root, classTypeName);
            if (classDeclaration != null)
            {
                // IsSameAs is checked against every member node under the class, including members
                // of nested types, and a match throws
                // MemberWithSameIdentifierAlreadyExistsException.
                if (classDeclaration
                    .DescendantNodes()
                    .OfType<MemberDeclarationSyntax>()
                    .Any(m => m.IsSameAs(memberDeclaration)))
                {
                    throw new MemberWithSameIdentifierAlreadyExistsException("Member with this identifier already exists.");
                }

                // AddMembers returns a new class node, so the root must be rebuilt around it on
                // the next line.
                ClassDeclarationSyntax newClassDeclaration = classDeclaration
                    .AddMembers(memberDeclaration);

                // The class is replaced by reference, which works because classDeclaration was
                // found in this same root.
                root = root.ReplaceNode(classDeclaration, newClassDeclaration);

            }
            // format output

            if (formatOutput)
            {
                // formats also xml doc
                root = Formatter.Format(root, workspace) as CompilationUnitSyntax;
            }
            // The result is whatever the formatter returns cast to CompilationUnitSyntax, or the
            // unformatted root when formatting is off.
            return root;
        }

        /// <summary>
        /// Builds a call whose arguments are all string literals, reached through the member chain.
        /// accessedFromMembers must hold at least one name.
        /// </summary>
        private InvocationExpressionSyntax CreateMethodCallWithStringLiterals(string methodName, string[] arguments, string[] accessedFromMembers)
        {
            var args = arguments.Select(a => SyntaxFactory.Argument(CreateStringLiteral(a)));
            return SyntaxFactory.InvocationExpression(CreateMemberAccess(accessedFromMembers, SyntaxFactory.IdentifierName(methodName)),
                SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList<ArgumentSyntax>(args)));
        }

        /// <summary>
        /// SyntaxFactory.Literal escapes the text, so quotes and backslashes in value stay valid
        /// C#.
        /// </summary>
        private ExpressionSyntax CreateStringLiteral(string value) =>
            SyntaxFactory.LiteralExpression(
                SyntaxKind.StringLiteralExpression,
                SyntaxFactory.Literal(value));

        /// <summary>
        /// Produces the shortest name the display format allows, for example List&lt;int&gt;
        /// instead of System.Collections.Generic.List&lt;System.Int32&gt;. That is why callers add
        /// the using directive first.
        /// </summary>
        private string TypeSymbolToMinimalIdentifier(ITypeSymbol propertyType) => propertyType.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);

        /// <summary>
        /// Maps each AccessKind to its keyword token: Internal, Private, Protected and Public.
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
        /// Adds a compilation-unit-level using for the type's namespace when no using anywhere in
        /// the root already names it. It then recurses into array element types and generic type
        /// arguments. For List&lt;Foo.Bar&gt;, it ensures both System.Collections.Generic and Foo.
        /// </summary>
        private CompilationUnitSyntax AddUsingIfMissing(CompilationUnitSyntax root, ITypeSymbol type)
        {
            // for an array type, the using is added for its element type
            if (type is IArrayTypeSymbol array)
            {
                // An array adds only its element's namespace, so int[][] recurses twice down to
                // int and adds System.
                root = AddUsingIfMissing(root, array.ElementType);
                return root;
            }

            // is there already using for this namespace?
            UsingDirectiveSyntax usingDirectiveSx = root.DescendantNodes().OfType<UsingDirectiveSyntax>()
                .FirstOrDefault(u => u.Name.GetText().ToString() == type.ContainingNamespace.ToDisplayString());

            // it does not, add new using for namespace
            if (usingDirectiveSx == null)
            {
                // add namespace
                usingDirectiveSx = SyntaxFactory.UsingDirective(SyntaxFactory.ParseName(type.ContainingNamespace.ToDisplayString()));
                root = root.AddUsings(usingDirectiveSx);
            }

            // anaysis for generic arguments in type
            if (type is INamedTypeSymbol namedType && namedType.IsGenericType)
            {
                // Each type argument is processed by the same rule, so nested generics such as
                // Dictionary<string, List<int>> are covered at every level.
                foreach (ITypeSymbol typeArgument in namedType.TypeArguments)
                    root = AddUsingIfMissing(root, typeArgument);
            }

            return root;
        }

        /// <summary>
        /// Returns the first class in document order whose identifier matches, or null when none
        /// does.
        /// </summary>
        private ClassDeclarationSyntax GetClassByType(CompilationUnitSyntax root, string typeName)
        {
            return root.DescendantNodes()
                .OfType<ClassDeclarationSyntax>()
                .FirstOrDefault(c => c.Identifier.ValueText == typeName);
        }

        /// <summary>
        /// Returns a literal expression for strings, chars, whole and floating numbers, and bools,
        /// and null for anything else. The string and char checks come first so they are not
        /// treated as numbers.
        /// </summary>
        private LiteralExpressionSyntax ObjectToLiteralExpression(object e)
        {
            if (e is string) return SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, ObjectToLiteral(e));
            if (e is char) return SyntaxFactory.LiteralExpression(SyntaxKind.CharacterLiteralExpression, ObjectToLiteral(e));
            // The numeric literal token comes from ObjectToLiteral, which picks the overload for
            // the exact runtime type. That way an int 5 is written as 5 and a float 1.5 as 1.5F.
            if (e.IsIntegerNumber()) return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, ObjectToLiteral(e));
            if (e.IsFloatingNumber()) return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, ObjectToLiteral(e));
            if (e is bool b)
            {
                // Bools have no literal token, so each value maps to its own literal kind.
                if (b) return SyntaxFactory.LiteralExpression(SyntaxKind.TrueLiteralExpression);
                return SyntaxFactory.LiteralExpression(SyntaxKind.FalseLiteralExpression);
            }
            return null;
        }

        /// <summary>
        /// Picks the Literal overload that matches the exact runtime type of e, so the emitted
        /// token carries the right suffix or form for that type.
        /// </summary>
        private SyntaxToken ObjectToLiteral(object e)
        {
            var type = e.GetType();

            if (type == typeof(short)) return SyntaxFactory.Literal(Convert.ToInt16(e));
            if (type == typeof(int)) return SyntaxFactory.Literal(Convert.ToInt32(e));
            if (type == typeof(long)) return SyntaxFactory.Literal(Convert.ToInt64(e));
            if (type == typeof(string)) return SyntaxFactory.Literal(e as string);
            if (type == typeof(byte)) return SyntaxFactory.Literal(Convert.ToByte(e));
            if (type == typeof(float)) return SyntaxFactory.Literal(Convert.ToSingle(e));
            if (type == typeof(char)) return SyntaxFactory.Literal(Convert.ToChar(e));
            if (type == typeof(decimal)) return SyntaxFactory.Literal(Convert.ToDecimal(e));
            if (type == typeof(double)) return SyntaxFactory.Literal(Convert.ToDouble(e));
            if (type == typeof(sbyte)) return SyntaxFactory.Literal(Convert.ToSByte(e));
            if (type == typeof(ushort)) return SyntaxFactory.Literal(Convert.ToUInt16(e));
            if (type == typeof(uint)) return SyntaxFactory.Literal(Convert.ToUInt32(e));
            if (type == typeof(ulong)) return SyntaxFactory.Literal(Convert.ToUInt64(e));
            // Types outside the listed ones fall through to a default token.
            return default(SyntaxToken);
        }
    }
}
