/*
 * Works out the C# result type, resolved identifiers and errors of DotVVM design-time bindings by
 * translating each binding expression into a Roslyn syntax tree and asking a semantic model about
 * it. The tree is a class whose properties mirror the binding local parameters and whose method
 * declares a variable "x" initialized with the translated expression. PopulateAllBindings puts
 * many bindings into one tree, with one namespace per data context stack, while PopulateBinding
 * and the node-based ResolveRootOperation build a separate tree for one binding through
 * TryPrepareTree and PrepareTree. Compiler diagnostics are filtered and mapped back to binding
 * nodes through the translator's annotation map, and a validation walker adds more errors. Results
 * are written with SetBindingProperties, or cleared with SetBindingPropertiesEmpty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Operations;
using Microsoft.CodeAnalysis.Text;
using DiagnosticSeverity = Microsoft.CodeAnalysis.DiagnosticSeverity;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    /// <summary>
    /// Each call adds its new trees to Compilation through AddSyntaxTrees, which returns a new
    /// Roslyn compilation, so the Compilation property itself stays unchanged between calls.
    /// </summary>
    public class DesignTimeBindingTypeResolver
    {
        /// <summary>
        /// The generated class whose properties stand for the binding's local parameters.
        /// </summary>
        public const string RoslynBindingClosureClassName = "Class123";

        public Compilation Compilation { get; }

        public ISyntaxGenerator SyntaxGenerator { get; }

        public DesignTimeControlResolver ControlResolver { get; }

        private readonly DotvvmConfiguration configuration;
        /// <summary>
        /// Supplies the binding local parameters of a data context stack; they become class
        /// properties, the translator's PossibleParameters, and the source of generated type trees.
        /// </summary>
        private readonly DataContextParameterResolver dataContextParameterResolver;

        public DesignTimeBindingTypeResolver(Compilation compilation, DotvvmConfiguration configuration, ISyntaxGenerator syntaxGenerator,
            DesignTimeControlResolver controlResolver, DataContextParameterResolver dataContextParameterResolver)
        {
            Compilation = compilation;
            this.configuration = configuration;
            SyntaxGenerator = syntaxGenerator;
            ControlResolver = controlResolver;
            this.dataContextParameterResolver = dataContextParameterResolver;
        }

        /// <summary>
        /// The identifiers are read from the binding's value token and matched against the semantic
        /// model, so BindingBlock must be a node of the tree that semanticModel was built for.
        /// </summary>
        public IReadOnlyList<ResolvedExpressionNode> GetResolvedIdentifiers(TranslatedBindingInfo translated, SemanticModel semanticModel)
        {
            return ExpressionResolverHelper.ResolveIdentifiers(semanticModel, translated.DesignTimeBinding.BindingNode.ValueNode.ValueToken, translated.Translator, translated.BindingBlock, true);
        }

        /// <summary>
        /// Translates the bindings to C#, and assigns the <see cref="DesignTimeBinding.ResultType"/> and <see cref="DesignTimeBinding.ResolvedIdentifiers"/> properties.
        /// If translation of the binding or determination of result type fails, the properties are not set.
        /// </summary>
        /// <param name="bindings"></param>
        public void PopulateAllBindings(List<DesignTimeBinding> bindings)
        {
            // Bindings whose translation throws are left out of TranslatedBindings and keep only
            // the error added in PrepareMultiTree.
            var multiTreeInfo = PrepareMultiTree(bindings);
            var tree = multiTreeInfo.RoslynSyntaxTree;

            // Generated trees are gathered once for all distinct stacks and deduplicated, because
            // Roslyn rejects adding a syntax tree that is already in the compilation.
            var generatedTrees = bindings.Select(b => b.DataContextTypeStack as DesignTimeDataContextStack).Distinct().SelectMany(GetGeneratedTypeSyntaxTrees).Distinct().ToList();
            var semanticModel = Compilation.AddSyntaxTrees(tree).AddSyntaxTrees(generatedTrees).GetSemanticModel(tree);

            // Keyed by namespace name; PrepareMultiTree numbers the names
            // ("BindingNamespace123_0", "BindingNamespace123_1", ...), so ToDictionary sees no
            // duplicate keys.
            var namespaces =
                tree.GetRoot()
                    .CastTo<CompilationUnitSyntax>()
                    .Members.OfType<NamespaceDeclarationSyntax>()
                    .ToDictionary(ns => ns.Name.CastTo<IdentifierNameSyntax>().Identifier.Text);
            foreach (var bindingInfo in multiTreeInfo.TranslatedBindings)
            {
                // The block recorded in PrepareMultiTree belongs to a method node built before the
                // tree was put together, so the matching method is looked up by name in the first
                // member (the class) of its namespace. Method names restart at BindingMethod_0 in
                // every namespace, so the namespace has to be found first.
                var methodDeclaration = namespaces[bindingInfo.NamespaceName].Members
                    .First()
                    .CastTo<ClassDeclarationSyntax>()
                    .Members
                    .OfType<MethodDeclarationSyntax>()
                    .First(m => m.Identifier.Text == bindingInfo.BindingBlock.Parent.CastTo<MethodDeclarationSyntax>().Identifier.Text);

                // This must come before ResolveRootOperation and GetResolvedIdentifiers, which
                // both query the semantic model with this block.
                bindingInfo.BindingBlock = methodDeclaration.Body;
                var rootOperation = ResolveRootOperation(semanticModel, bindingInfo);

                // Parser errors from every node of the expression are copied to the binding, each
                // with the node's trimmed text range.
                foreach (var node in bindingInfo.ExpressionRoot.EnumerateNodes())
                {
                    foreach (var nodeError in node.NodeErrors)
                    {
                        bindingInfo.DesignTimeBinding.Errors.Add(new BindingError(nodeError, node.ToTrimmedTextRange()));
                    }
                }

                SetBindingProperties(bindingInfo.DesignTimeBinding, rootOperation, semanticModel, GetResolvedIdentifiers(bindingInfo, semanticModel));
            }

            // Bindings that still report IsResolved as false after the loop get empty properties.
            foreach (var bindingInfo in bindings)
            {
                if (!bindingInfo.IsResolved)
                {
                    bindingInfo.SetBindingPropertiesEmpty();
                }
            }
        }

        /// <summary>
        /// Translates the binding to C#, and assigns the <see cref="DesignTimeBinding.ResultType"/> and <see cref="DesignTimeBinding.ResolvedIdentifiers"/> properties.
        /// If translation of the binding or determination of result type fails, the properties are not set.
        /// </summary>
        /// <param name="binding"></param>
        public bool PopulateBinding(DesignTimeBinding binding)
        {
            // A new translator for each binding, because it carries per-binding settings and the
            // annotation map used later to map diagnostics back.
            var translator = new BindingToRoslynTranslator(SyntaxGenerator);
            var node = binding.BindingNode.GetBindingValueRoot();
            TranslatedBindingInfo bindingInfo;
            if (!TryPrepareTree(node, binding, translator, out bindingInfo))
            {
                binding.SetBindingPropertiesEmpty();
                return false;
            }
            // The semantic model is built for the binding's own tree; the generated type trees are
            // added only so its references resolve.
            var semanticModel = Compilation.AddSyntaxTrees(bindingInfo.BindingBlock.SyntaxTree)
                .AddSyntaxTrees(GetGeneratedTypeSyntaxTrees(binding.DataContextTypeStack as DesignTimeDataContextStack))
                .GetSemanticModel(bindingInfo.BindingBlock.SyntaxTree);

            foreach (var node_ in bindingInfo.ExpressionRoot.EnumerateNodes()) {
                foreach (var nodeError in node_.NodeErrors) {
                    binding.Errors.Add(new BindingError(nodeError, node_.ToTrimmedTextRange()));
                }
            }

            var rootOperation = ResolveRootOperation(semanticModel, bindingInfo);
            SetBindingProperties(binding, rootOperation, semanticModel, GetResolvedIdentifiers(bindingInfo, semanticModel));
            return true;
        }

        /// <summary>
        /// Stores the result type, falling back to object when the root operation has no type,
        /// together with the local parameters and generated trees recomputed from the same stack.
        /// </summary>
        private void SetBindingProperties(DesignTimeBinding binding, IOperation rootOperation, SemanticModel semanticModel, IReadOnlyList<ResolvedExpressionNode> resolvedIdentifiers)
        {
            var stack = binding.DataContextTypeStack as DesignTimeDataContextStack;
            binding.SetBindingProperties(
                DesignTimeTypeDescriptor.Create(rootOperation.Type ?? semanticModel.Compilation.ObjectType),
                resolvedIdentifiers,
                GetBindingLocalParameters(stack),
                GetGeneratedTypeSyntaxTrees(stack).ToList());
        }

        /// <summary>
        /// Materialized, because callers enumerate the parameters more than once.
        /// </summary>
        private IReadOnlyList<BindingLocalParameter> GetBindingLocalParameters(DesignTimeDataContextStack dataContext) =>
            dataContextParameterResolver.GetBindingLocalParameters(dataContext).ToList();

        /// <summary>
        /// Syntax of the types generated for the markup (e.g. a control with @property directives)
        /// that the binding's parameters refer to; they are not part of the project's compilation.
        /// </summary>
        private IEnumerable<SyntaxTree> GetGeneratedTypeSyntaxTrees(DesignTimeDataContextStack dataContext) =>
            GetBindingLocalParameters(dataContext).Select(p => p.TypeDescriptor?.GeneratedTypeClass).Where(t => t != null).Distinct();

        /// <summary>
        /// Compiles the node against Compilation plus its own tree only. Returns null when the data
        /// context is missing or translation fails; in that case the error has already been added
        /// to the binding.
        /// </summary>
        public IOperation ResolveRootOperation(BindingParserNode rootNode, DesignTimeBinding binding)
        {
            var translator = new BindingToRoslynTranslator(SyntaxGenerator);
            TranslatedBindingInfo bindingInfo;
            if (!TryPrepareTree(rootNode, binding, translator, out bindingInfo))
                return null;
            var semanticModel = Compilation.AddSyntaxTrees(bindingInfo.BindingBlock.SyntaxTree).GetSemanticModel(bindingInfo.BindingBlock.SyntaxTree);

            return ResolveRootOperation(semanticModel, bindingInfo);
        }

        /// <summary>
        /// Relies on the block's first statement being the declaration of the main expression's
        /// variable. Initializer diagnostics are reported first, then errors from the validation
        /// walker over the root operation.
        /// </summary>
        public IOperation ResolveRootOperation(SemanticModel model, TranslatedBindingInfo binding)
        {
            var tree = model.SyntaxTree;
            var method = binding.BindingBlock;
            // Only the first declaration is checked for diagnostics; the extra expressions'
            // declarations that follow it are not examined here.
            var variableNode = method.Statements.First().CastTo<LocalDeclarationStatementSyntax>().Declaration;

            // only return errors that are later visible from C#
            HandleVariableErrors(binding.ExpressionRoot, binding.Translator, tree, model, variableNode, !typeof(IStaticValueBinding).IsAssignableFrom(binding.DesignTimeBinding.BindingType))
                .ApplyAction(binding.DesignTimeBinding.Errors.AddRange);
            var rootOperation = ResolveRootOperation(model, method);

            // TranslatedToJavascript is set for binding types assignable to IValueBinding, and the
            // annotation map lets the walker relate operations back to parser nodes.
            var validator = new BindingValidationOperationWalker()
            {
                RootNode = binding.ExpressionRoot,
                AnnotatedNodes = binding.Translator.AnotationMap,
                TranslatedToJavascript = typeof(IValueBinding).IsAssignableFrom(binding.DesignTimeBinding.BindingType)
            };
            rootOperation.Accept(validator);
            binding.DesignTimeBinding.Errors.AddRange(validator.Errors);
            return rootOperation;
        }

        /// <summary>
        /// Returns the operation of the first variable's initializer in the block, without an outer
        /// conversion.
        /// </summary>
        public IOperation ResolveRootOperation(SemanticModel model, BlockSyntax method)
        {
            var variableOperation =
                model.GetOperationCore(method)
                    .CastTo<IBlockOperation>()
                    .Operations.OfType<IVariableDeclarationGroupOperation>()
                    .First()
                    .Declarations
                    .First();

            // Roslyn may attach the initializer to the declaration or to its declarator, so both
            // places are checked.
            var initializer = variableOperation.Initializer
                              ?? variableOperation.Declarators.First().Initializer;

            // An outer conversion comes from converting to the declared expected type, so its
            // operand is taken to get the expression's own type. For example, with expected type
            // object and an int property, Value is a conversion to object, and the operand, of
            // type int, is returned.
            return
                initializer.Value
                    .As<IConversionOperation>()?.Operand
                ?? initializer.Value;
        }


        /// <summary>
        /// On failure it adds an error to the binding, sets bindingInfo to null and returns false;
        /// translation exceptions are caught rather than thrown.
        /// </summary>
        private bool TryPrepareTree(
            BindingParserNode node,
            DesignTimeBinding binding,
            BindingToRoslynTranslator translator,
            out TranslatedBindingInfo bindingInfo)
        {
            if (binding.DataContextTypeStack == null)
            {
                binding.Errors.Add(new BindingError(
                    "Could not resolve binding because DataContext type is unknown. Chenck DataContext or DataSource attribute of parent element(s).",
                    (node.ToTrimmedTextRange())));
                bindingInfo = null;
                return false;
            }
            try
            {
                // Takes the first member of the class as the method, which holds because
                // GetBindingClassMembers puts the method before the parameter properties.
                var method = PrepareTree(node, binding, translator)
                                    .GetRoot()
                                    .CastTo<CompilationUnitSyntax>()
                                    // Namespace
                                    .Members
                                    .OfType<NamespaceDeclarationSyntax>()
                                    .First()
                                    // Class
                                    .Members.OfType<ClassDeclarationSyntax>()
                                    .First()
                                    // Method
                                    .Members.First()
                                    .CastTo<MethodDeclarationSyntax>()
                                    .Body;
                // The namespace name is null because a single-binding tree has just one namespace.
                bindingInfo = new TranslatedBindingInfo(method, translator, node, binding, null);
            }
            catch (Exception ex)
            {
                bindingInfo = null;
                binding.Errors.Add(new BindingError($"Could not translate binding to C# syntax tree: {ex.Message}", (node.ToTrimmedTextRange())));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Groups bindings by data context stack. Each group becomes a namespace with its own
        /// usings and a class holding the parameter properties followed by one method per binding.
        /// A namespace is emitted even when every binding in it fails.
        /// </summary>
        public MultiTreeInfo PrepareMultiTree(IList<DesignTimeBinding> bindings)
        {
            var bindingMethodInfos = new List<TranslatedBindingInfo>();
            var namespaces = new List<NamespaceDeclarationSyntax>();
            var namespaceIndex = 0;

            var bindingsPerDataContext = bindings.GroupBy(b => b.DataContextTypeStack.CastTo<DesignTimeDataContextStack>());

            foreach (var dataContextBinding in bindingsPerDataContext)
            {
                var namespaceName = "BindingNamespace123_" + namespaceIndex++;
                // Deprecated aliases are included, so the generated usings also cover names like
                // ViewModel and Parent0ViewModel.
                var namespaceImports = GetAllNamespaceImports(dataContextBinding.Key, true).Select(SyntaxGenerator.CreateUsingDirective);

                var classMembers = new List<MemberDeclarationSyntax>();
                classMembers.AddRange(GetBindingLocalParameters(dataContextBinding.Key).Select(SyntaxGenerator.CreateProperty));   // properties List<MemberDeclarationSyntax>

                var methodIndex = 0;
                foreach (var binding in dataContextBinding)
                {
                    try
                    {
                        var translator = new BindingToRoslynTranslator(SyntaxGenerator);

                        var node = binding.BindingNode.GetBindingValueRoot();
                        var allExpressions = PrepareExpressionSyntax(node, binding, translator);

                        // Every expression becomes a variable declaration based on the name "x",
                        // typed by the expected type when there is one.
                        var methodDeclaration = SyntaxGenerator.CreateMethod("BindingMethod_" + methodIndex++,
                            SyntaxGenerator.ExpressionsToVariableDeclarations(allExpressions, "x", binding.ExpectedType?.Symbol).ToArray());

                        classMembers.Add(methodDeclaration);
                        // This block is not yet part of the final tree; PopulateAllBindings swaps
                        // it for the tree's node before querying the model.
                        bindingMethodInfos.Add(new TranslatedBindingInfo(methodDeclaration.Body, translator, node, binding, namespaceName));
                    }
                    catch (Exception e)
                    {
                        // The error covers the whole binding value from offset 0, since the parsed
                        // node may not exist if getting it threw.
                        binding.Errors.Add(new BindingError($"Could not translate binding to C# syntax tree: {e.Message}", 0, binding.BindingNode.Value.Length));
                    }
                }

                namespaces.Add(SyntaxGenerator.CreateNamespace(namespaceImports, namespaceName, SyntaxGenerator.CreateClass(RoslynBindingClosureClassName, classMembers.ToArray())));
            }

            return new MultiTreeInfo(SyntaxGenerator.CreateTree(Compilation, namespaces), bindingMethodInfos);
        }

        /// <summary>
        /// Pairs the combined tree with the infos of the bindings that translated, in the order
        /// they were generated.
        /// </summary>
        public class MultiTreeInfo
        {
            public MultiTreeInfo(SyntaxTree roslynSyntaxTree, List<TranslatedBindingInfo> translatedBindings)
            {
                RoslynSyntaxTree = roslynSyntaxTree;
                TranslatedBindings = translatedBindings;
            }

            public SyntaxTree RoslynSyntaxTree { get; }

            public IReadOnlyList<TranslatedBindingInfo> TranslatedBindings { get; }
        }

        /// <summary>
        /// Links a translated method block to its translator, parser root and binding, so results
        /// from the semantic model can be mapped back to markup.
        /// </summary>
        public class TranslatedBindingInfo
        {
            public TranslatedBindingInfo(
                BlockSyntax bindingBlock,
                BindingToRoslynTranslator translator,
                BindingParserNode expressionRoot,
                DesignTimeBinding binding,
                string namespaceName)
            {
                BindingBlock = bindingBlock;
                Translator = translator;
                ExpressionRoot = expressionRoot;
                DesignTimeBinding = binding;
                NamespaceName = namespaceName;
            }

            /// <summary>
            /// Settable so that it can be pointed at the node inside the final tree.
            /// </summary>
            public BlockSyntax BindingBlock { get; set; }

            public BindingToRoslynTranslator Translator { get; }

            public BindingParserNode ExpressionRoot { get; }

            public DesignTimeBinding DesignTimeBinding { get; }

            public string NamespaceName { get; }
        }

        /// <summary>
        /// Builds a one-binding tree: namespace "Namespace123", with usings that include deprecated
        /// aliases, and a class whose first member is the method.
        /// </summary>
        public SyntaxTree PrepareTree(BindingParserNode node, DesignTimeBinding binding, BindingToRoslynTranslator translator)
        {
            var expressions = PrepareExpressionSyntax(node, binding, translator);
            var classMembers = GetBindingClassMembers(binding, expressions);

            var namespaceImports = GetAllNamespaceImports((DesignTimeDataContextStack)binding.DataContextTypeStack, true).Select(SyntaxGenerator.CreateUsingDirective);
            return SyntaxGenerator.CreateTree(Compilation, namespaceImports, "Namespace123", SyntaxGenerator.CreateClass(RoslynBindingClosureClassName, classMembers.ToArray()));
        }

        private List<MemberDeclarationSyntax> GetBindingClassMembers(DesignTimeBinding binding, IEnumerable<ExpressionSyntax> allExpressions)
        {
            // The method goes first in the list; TryPrepareTree finds it by position.
            var declarations = new List<MemberDeclarationSyntax> { SyntaxGenerator.CreateMethod("Method123", SyntaxGenerator.ExpressionsToVariableDeclarations(allExpressions, "x", binding?.ExpectedType?.Symbol).ToArray())};

            var parameters = GetBindingLocalParameters((DesignTimeDataContextStack)binding.DataContextTypeStack).Select(SyntaxGenerator.CreateProperty);
            declarations.AddRange(parameters);

            return declarations;
        }

        /// <summary>
        /// Configures the translator before visiting the node, then returns the main expression
        /// first, followed by the translator's extra expressions; ResolveRootOperation relies on
        /// this order.
        /// </summary>
        private IEnumerable<ExpressionSyntax> PrepareExpressionSyntax(BindingParserNode node, DesignTimeBinding binding, BindingToRoslynTranslator translator)
        {
            var defaultParameter = RoslynSyntaxHelper.GetScopeParameter(binding);

            translator.DefaultParameter = defaultParameter;
            translator.DefaultParameterMembers = GetDefaultParameterMembers(binding);
            translator.IsAssigmentAllowed = RoslynSyntaxHelper.IsAssignmentAllowed(binding);
            translator.IsStaticContextAllowed = RoslynSyntaxHelper.IsStaticContentAllowed(binding);
            translator.Registry = IdentifierAliasRegistry.Default;
            // The names of the binding local parameters, the same ones PrepareTree and
            // PrepareMultiTree emit as class properties.
            translator.PossibleParameters = new HashSet<string>(GetBindingLocalParameters((DesignTimeDataContextStack)binding.DataContextTypeStack).Select(p => p.Name));
            var expression = translator.Visit(node);
            return new[] { expression }.Concat(translator.ExtraExpressions);
        }

        /// <summary>
        /// Public member names of the scope parameter type and its base types; an empty set when
        /// the binding or the type is null.
        /// </summary>
        public HashSet<string> GetDefaultParameterMembers(DesignTimeBinding binding)
        {
            var type = binding == null ? null : RoslynSyntaxHelper.GetScopeParameterType(binding);
            return new HashSet<string>(type?.BaseTypeAndSelfPublicMembers(false).Select(m => m.Name) ?? Enumerable.Empty<string>());
        }

        /// <summary>
        /// Aliases from the imports that have one, followed by the registry's default aliases.
        /// </summary>
        public List<AliasInfo> GetAllAliases(DesignTimeBinding binding, bool includeDeprecated = false)
        {
            return
                GetAllNamespaceImports((DesignTimeDataContextStack)binding.DataContextTypeStack, includeDeprecated)
                    .Where(i => i.HasAlias)
                    .Select(i => new AliasInfo(i.Alias, true))
                    .Concat(IdentifierAliasRegistry.Default.AliasesList())
                    .ToList();
        }

        private List<NamespaceImport> GetAllNamespaceImports(DesignTimeDataContextStack dataContext, bool includeDeprecated)
        {
            // Order: configured markup imports, then the stack's own imports, then the namespace
            // of each type on the stack.
            var imports = configuration.Markup.ImportedNamespaces
                .Concat(dataContext?.NamespaceImports ?? Enumerable.Empty<NamespaceImport>())
                .Concat(GetImplicitlyImportedNamespaces(dataContext));
            if (includeDeprecated)
                imports = imports.Concat(GetImportsFromDeprecatedAliases(dataContext));
            return imports.ToList();
        }

        /// <summary>
        /// Lazily yields an error for each diagnostic inside the first variable's initializer,
        /// except the tolerated ones. The parser node is found through the translation annotation
        /// on the syntax node at the diagnostic, or on one of its ancestors, falling back to the
        /// root node.
        /// </summary>
        private static IEnumerable<BindingError> HandleVariableErrors(BindingParserNode node, BindingToRoslynTranslator translator, SyntaxTree tree, SemanticModel model, VariableDeclarationSyntax variableNode, bool canBeVoid)
        {
            var type = variableNode.Type;
            var varInitializer = variableNode.Variables.First().Initializer;
            var diags = model.GetDiagnostics(varInitializer.Span);
            foreach (var d in diags)
            {
                // in DotVVM, bindings are allowed to resolve to void 
                if (canBeVoid && d.Id == "CS0815")
                {
                    if (d.Location.SourceSpan.Start <= varInitializer.Span.Start && d.Location.SourceSpan.End >= varInitializer.Span.End)
                        continue;
                }

                var mapKey = tree.GetRoot().FindNode(d.Location.SourceSpan).GetAnnotationInherited("ExpressionTranslatorBase _NodeMapAnnotation");
                var sourceNode = mapKey == null ? node : translator.AnotationMap[mapKey];

                // allow implicit casts to string
                var args = ReflectionHelper.GetPropertyValue<object[]>(d, "Arguments");

                // CS0019 with operator and two operand types. For example, Status == "Active" with
                // an enum Status gives args [==, enum, string]; a is not string, so the two are
                // swapped, and the string-enum pair is then skipped.
                if (d.Id == "CS0019" && sourceNode is BinaryOperatorBindingParserNode && args != null && args.Length == 3)
                {
                    var a = args[1] as ITypeSymbol;
                    var b = args[2] as ITypeSymbol;
                    if (a != null && b != null)
                    {
                        if (a.FullName() != "System.String") // swap them, so that string is tested first
                        {
                            var t = a;
                            a = b;
                            b = t;
                        }
                        if (a.FullName() == "System.String" && b.TypeKind == TypeKind.Enum)
                            continue;
                    }
                }

                // CS0029 is skipped when its target type, a SymbolDistinguisher description in the
                // second argument, displays as IValueBinding.
                if (d.Id == "CS0029" && args != null && args.Length == 2)
                {
                    if (args[1]?.GetType().ToString() == "Microsoft.CodeAnalysis.CSharp.SymbolDistinguisher+Description" &&
                        args[1].ToString() == "DotVVM.Framework.Binding.Expressions.IValueBinding")
                        continue;
                }

                yield return new BindingError(d.GetMessage(), sourceNode.ToTrimmedTextRange());
            }
        }

        private ISymbol GetSymbolOrOperationType(SyntaxNode node)
        {
            return ExpressionResolverHelper.GetSymbolOrOperationType(Compilation, node);
        }

        /// <summary>
        /// Gets the implicitly imported namespaces (i.e. namespaces that are always available and don't have to be explicitly imported)
        /// </summary>
        private static IEnumerable<NamespaceImport> GetImplicitlyImportedNamespaces(IDataContextStack datacontext)
        {
            // Each type on the stack contributes its namespace with no alias, deduplicated by
            // NamespaceImport equality.
            return
                datacontext
                    .CastTo<DesignTimeDataContextStack>()
                    .ToEnumerable()
                    .Select(t => new NamespaceImport(t.NamespaceName(), null))
                    .Distinct();
        }

        /// <summary>
        /// Gives each stack type the alias Parent{i}ViewModel, numbered in enumeration order, plus
        /// ViewModel for the current data context type and RootViewModel for the last type on the
        /// stack. For example, a three-type stack gives Parent0ViewModel to Parent2ViewModel.
        /// Returns nothing when dataContext is null.
        /// </summary>
        private static IEnumerable<NamespaceImport> GetImportsFromDeprecatedAliases(DesignTimeDataContextStack dataContext)
        {
            if (dataContext == null)
                return Enumerable.Empty<NamespaceImport>();

            var parentImports = dataContext
                .ToEnumerable()
                .Select((t, i) => new NamespaceImport(t.ToDisplayString(), $"Parent{i}ViewModel"));

            var viewModelImports = new List<NamespaceImport>
            {
                new NamespaceImport(dataContext.DataContextTypeSymbol.ToDisplayString(), "ViewModel"),
                new NamespaceImport(dataContext.ToEnumerable().Last().ToDisplayString(), "RootViewModel")
            };

            return parentImports.Concat(viewModelImports);
        }
    }
}
