/*
 * Inserts DotVVM registration and configuration calls into a web project's startup code inside
 * Visual Studio by editing Roslyn syntax trees. Each public entry point first reads the project
 * directory from a dialog value and does nothing when it is empty. It then builds a compilation
 * for the project and resolves the target method symbols. The shared tail finds each symbol's
 * declaring syntax, appends generated statements to method bodies with a DocumentEditor, formats
 * the root, switches to the UI thread and applies the new solution to the workspace. Missing
 * symbols, or more than one implementation of IDotvvmStartup.Configure, end in exceptions.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Editing;
using Microsoft.VisualStudio.Threading;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Microsoft.CodeAnalysis.FindSymbols;

using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using ProjectInfo = DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment.ProjectInfo;
using DotVVM.Integration.VisualStudio.Common.Helpers;
using DotVVM.Framework.Utils;
using DotVVM.Framework.Configuration;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.LanguageServices;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.Common.Exceptions;
using Microsoft.CodeAnalysis.Options;
using Microsoft.CodeAnalysis.Formatting;

namespace DotVVM.Integration.VisualStudio.Services {
    [Export]
    public class StartupService {
        /// <summary>
        /// Every edit reads workspace.CurrentSolution to map a syntax tree to its document and
        /// writes back through TryApplyChanges.
        /// </summary>
        private readonly Workspace workspace;
        private readonly IDialogsHelper dialogsHelper;
        private readonly IProjectSystemService projectSystemService;
        private readonly IThreadingService threadingService;
        /// <summary>
        /// Builds the invocation expressions and using directives that the edits append.
        /// </summary>
        private readonly RoslynCodeGenerator codeGenerator;

        /// <summary>
        /// These names are joined to the project directory, but the resulting path is only
        /// null-checked or used to look up the containing project. The file itself is never opened.
        /// </summary>
        private const string StartupFileName = "Startup.cs";
        private const string ProgramFileName = "Program.cs";
        private const string DotvvmStartupFileName = "DotvvmStartup.cs";

        [ImportingConstructor]
        public StartupService([Import(typeof(VisualStudioWorkspace))] Workspace workspace, IDialogsHelper dialogsHelper, IProjectSystemService projectSystemService, IThreadingService threadingService) {
            this.workspace = workspace;
            this.dialogsHelper = dialogsHelper;
            this.projectSystemService = projectSystemService;
            this.threadingService = threadingService;
            this.codeGenerator = new RoslynCodeGenerator();
        }

        /// <summary>
        /// The DotvvmStartup.cs path only identifies the project. The edit goes to whichever class
        /// in that project implements IDotvvmStartup.Configure.
        /// </summary>
        public async Task AddOptionsCallToDotvvmStartupAsync(string optionName) {
            var dotvvmStartupFilePath = GetClassFilePath(DotvvmStartupFileName);
            if (dotvvmStartupFilePath != null) {
                var (typeFinder, project) = await this.GetContextAsync(dotvvmStartupFilePath);
                await this.AddOptionsCallToDotvvmStartupClassAsync(optionName, typeFinder, project);
            }
        }

        /// <summary>
        /// The parameters become the arguments of a call made on "config", and each using directive
        /// is added to the edited file's compilation unit.
        /// </summary>
        public async Task AddConfigureCallToDotvvmStartupAsync(string methodCallName, string[] parameters, params string[] usingDirectives) {
            var dotvvmStartupFilePath = GetClassFilePath(DotvvmStartupFileName);
            if (dotvvmStartupFilePath != null) {
                var (typeFinder, project) = await this.GetContextAsync(dotvvmStartupFilePath);
                await this.AddConfigCallToDotvvmStartupClassAsync(typeFinder, project, methodCallName, parameters, usingDirectives);
            }
        }

        /// <summary>
        /// isCore only picks which file name is combined for the emptiness check. The project
        /// itself comes from projectFullName, and the type searched for is always "Startup".
        /// </summary>
        public async Task AddConfigureCallsToStartupAsync(bool isCore, string projectFullName) {
            var startupFilePath = isCore
                ? GetClassFilePath(ProgramFileName)
                : GetClassFilePath(StartupFileName);
            if (startupFilePath is null) {
                return;
            }

            var project = workspace.GetRoslynProject(projectFullName);
            var compilation = await project.GetCompilationAsync();
            var typeFinder = new CompilationTypeFinder(compilation);
            var classTypeSymbol = typeFinder.FindTypeSymbol(project.Name, "Startup");

            if (classTypeSymbol == null) {
                throw new NotSupportedProjectLayoutException("Could not find Startup.cs. If you are using new Minimal API (.NET 6+), then please follow the documentation to register DotVVM manually.");
            }

            // A public instance Configuration method (the OWIN convention) is preferred. Otherwise
            // Configure is required, and its absence throws.
            var startupMethodSymbol = EnsureInterfaceConfigurationMethodSymbol(classTypeSymbol, "Configuration")
                                    ?? EnsureInterfaceConfigureMethodSymbol(classTypeSymbol);
            var startUpSyntaxTree = EnsureSyntaxTree(startupMethodSymbol);
            var startUpDocumentId = workspace.CurrentSolution.GetDocumentId(startUpSyntaxTree);
            var startUpDocument = workspace.CurrentSolution.GetDocument(startUpDocumentId);

            // The DotvvmStartup class is expected at the project name used as a namespace, e.g.
            // project "Web" gives "Web.DotvvmStartup". If that type is absent, the method returns
            // without writing anything.
            var dotvvmStartupTypeSymbol = compilation?.GetTypeByMetadataName($"{project.Name}.DotvvmStartup");
            if (dotvvmStartupTypeSymbol is not null) {
                startUpDocument = await AddDotvvmRegistrationSyntaxAsync(isCore, startUpDocument, classTypeSymbol, startupMethodSymbol, dotvvmStartupTypeSymbol);
                var root = await startUpDocument.GetSyntaxRootAsync();
                // The whole compilation unit is formatted with the workspace's options, so the
                // generated statements get the same indentation as the existing code.
                var compilationUnitSyntax = (CompilationUnitSyntax)Microsoft.CodeAnalysis.Formatting.Formatter.Format(root, workspace);
                var updatedSolution = workspace.CurrentSolution.WithDocumentSyntaxRoot(startUpDocumentId, compilationUnitSyntax);
                // TryApplyChanges runs only after the switch to the UI thread, which is why the
                // change is built into a solution value first.
                await threadingService.SwitchToUiThreadAsync();
                workspace.TryApplyChanges(updatedSolution);
            }
        }

        /// <summary>
        /// Core projects get calls in ConfigureServices and Configure. OWIN projects get statements
        /// in Configuration, plus the System.Web.Hosting using that their HostingEnvironment
        /// reference needs.
        /// </summary>
        private async Task<Document> AddDotvvmRegistrationSyntaxAsync(bool isCore, Document startUpDocument, ITypeSymbol startupTypeSymbol, IMethodSymbol startupMethodSymbol, INamedTypeSymbol dotvvmStartupTypeSymbol) {
            if (isCore) {
                return await AddDotvvmRegistrationStatementsCoreAsync(startupMethodSymbol, startUpDocument, dotvvmStartupTypeSymbol);
            } else {
                var newDocument = await AddDotvvmRegistrationStatementsOwinAsync(startupMethodSymbol, startUpDocument);
                return await EnsureUsingAsync(newDocument, "System.Web.Hosting", startupTypeSymbol);
            }

        }

        /// <summary>
        /// Both ConfigureServices and Configure are looked up on the class that declares the
        /// startup method. A missing method becomes a null dictionary key, which Dictionary rejects
        /// with an ArgumentNullException. An overloaded name makes SingleOrDefault throw. Unlike
        /// the OWIN path, this path does not check whether the calls already exist.
        /// </summary>
        private async Task<Document> AddDotvvmRegistrationStatementsCoreAsync(IMethodSymbol startupMethodSymbol,
            Document startUpDocument, INamedTypeSymbol dotvvmStartupTypeSymbol) {
            var documentEditor = await DocumentEditor.CreateAsync(startUpDocument);
            var configureServicesMethod = startupMethodSymbol.ContainingType.GetMembers("ConfigureServices").OfType<IMethodSymbol>().SingleOrDefault();
            // Generates a call to AddDotVVM on the "services" receiver with no arguments, passing
            // the DotvvmStartup symbol to the generator.
            var addDotVVMCall = codeGenerator.CreateMethodCall("AddDotVVM", (string[])null, dotvvmStartupTypeSymbol, new[] { "services" });
            var configureMethodBody = startupMethodSymbol.ContainingType.GetMembers("Configure").OfType<IMethodSymbol>().SingleOrDefault();
            // Generates a call to UseDotVVM on the "app" receiver with the single argument text
            // "env.ContentRootPath".
            var useDotVVMCall = codeGenerator.CreateMethodCall("UseDotVVM", new[] { "env.ContentRootPath" }, dotvvmStartupTypeSymbol, new[] { "app" });
            var replacements = new Dictionary<IMethodSymbol, ExpressionSyntax> {
                { configureServicesMethod, addDotVVMCall},
                { configureMethodBody, useDotVVMCall}

            };
            ReplaceMethodImplementation(documentEditor, replacements);
            return documentEditor.GetChangedDocument();
        }

        /// <summary>
        /// Calling this twice leaves the document unchanged the second time, because any
        /// member-access call named UseDotVVM inside Configuration counts as an existing
        /// registration.
        /// </summary>
        private async Task<Document> AddDotvvmRegistrationStatementsOwinAsync(IMethodSymbol startupMethodSymbol, Document startUpDocument) {
            var configurationMethod = startupMethodSymbol.ContainingType.GetMembers("Configuration").OfType<IMethodSymbol>().SingleOrDefault();
            var configurationDeclarationSx = EnsureMethodDeclarationSyntax(configurationMethod);
            if (configurationDeclarationSx.DescendantNodes().OfType<InvocationExpressionSyntax>().Any(m => m.Expression is MemberAccessExpressionSyntax ma && ma.Name.Identifier.Text == "UseDotVVM")) {
                // Do not try to add the method if it already exists
                return startUpDocument;
            }

            // Each statement string ends in a newline, so the appended lines do not run together
            // before formatting. The statements use the names app, HostingEnvironment and
            // DotvvmStartup as written, so they compile only where those names resolve.
            var newBodySyntax = new[] {
                SyntaxFactory.ParseStatement(@"var applicationPhysicalPath = HostingEnvironment.ApplicationPhysicalPath;
"),
                SyntaxFactory.ParseStatement(@"var dotvvmConfiguration = app.UseDotVVM<DotvvmStartup>(applicationPhysicalPath);
"),
                SyntaxFactory.ParseStatement(@"dotvvmConfiguration.AssertConfigurationIsValid();
"),
            };
            // The statements are added to the end of the existing body, after any code already in
            // Configuration.
            var updatedBody = configurationDeclarationSx.AddBodyStatements(newBodySyntax);

            var documentEditor = await DocumentEditor.CreateAsync(startUpDocument);
            documentEditor.ReplaceNode(configurationDeclarationSx, updatedBody);
            return documentEditor.GetChangedDocument();
        }

        /// <summary>
        /// A using is added only when no non-aliased directive has exactly the same name text.
        /// "System.Web.Hosting" matches itself, but an alias of that namespace does not count.
        /// </summary>
        private async Task<Document> EnsureUsingAsync(Document document, string fullUsing, ITypeSymbol startupTypeSymbol) {
            var documentEditor = await DocumentEditor.CreateAsync(document);
            // A freshly created editor's changed root is the document's own root, so the check
            // sees the usings as they stand after the earlier edits.
            var root = documentEditor.GetChangedRoot().As<CompilationUnitSyntax>();
            var startupMethodSyntax = EnsureTypeDeclarationSyntax(startupTypeSymbol);
            if (root != null && !root.Usings.Any(u => u.Alias == null && u.Name.ToString().Equals(fullUsing))) {
                var usingDirective = codeGenerator.CreateUsingDirective(fullUsing);
                var newStartupDeclarationSyntax = root.AddUsings(usingDirective);
                documentEditor.ReplaceNode(root, newStartupDeclarationSyntax);
            }
            return documentEditor.GetChangedDocument();
        }

        /// <summary>
        /// Despite the name, nothing is replaced. Each expression is wrapped in a statement and
        /// appended as the last statement of its method body. The nodes come from the symbols'
        /// declaring syntax, so they must belong to the editor's document, and that requires the
        /// symbols and the document to come from the same solution snapshot.
        /// </summary>
        private void ReplaceMethodImplementation(SyntaxEditor documentEditor, Dictionary<IMethodSymbol, ExpressionSyntax> methods) {
            foreach (var entry in methods) {
                var (method, replacement) = (entry.Key, entry.Value);
                var methodDeclarationSyntax = EnsureMethodDeclarationSyntax(method);
                var body = methodDeclarationSyntax.Body;
                // The trailing line break keeps the closing brace of the body on its own line
                // after the new statement.
                var newBody = body?.AddStatements(SyntaxFactory.ExpressionStatement(replacement))
                    .WithTrailingTrivia(SyntaxFactory.ElasticCarriageReturnLineFeed);
                documentEditor.ReplaceNode(body, newBody);
            }
        }

        /// <summary>
        /// The file path is mapped to a project through the project system, then to the Roslyn
        /// project by full name. The type finder wraps that project's compilation.
        /// </summary>
        private async Task<(CompilationTypeFinder finder, Project project)> GetContextAsync(string programFilePath) {
            var project = await this.projectSystemService.GetProjectByContainedFilePathAsync(programFilePath);
            var roslynProject = this.workspace.GetRoslynProject(project?.FullName);
            var compilation = await roslynProject.GetCompilationAsync();
            var typeFinder = new CompilationTypeFinder(compilation);
            return (typeFinder, roslynProject);
        }

        private async Task AddConfigCallToDotvvmStartupClassAsync(CompilationTypeFinder typeFinder, Project roslynProject, string methodCallName, string[] parameters, string[] usingDirectives) {
            // Exactly one class in this project must implement IDotvvmStartup.Configure, otherwise
            // an exception is thrown before any edit.
            var configureMethodSymbol = await this.FindConfigureMethodImplementationAsync(typeFinder, roslynProject);

            var directives = usingDirectives.Select(@using => codeGenerator.CreateUsingDirective(@using)).ToArray();
            // The call is made on the "config" receiver with the given parameters. The null
            // argument means no type symbol is passed to the generator.
            var methodCallExpression = codeGenerator.CreateMethodCall(methodCallName, parameters, null, new[] { "config" });

            var replacements = new Dictionary<IMethodSymbol, ExpressionSyntax> {
                [configureMethodSymbol] = methodCallExpression
            };

            var startUpSyntaxTree = EnsureSyntaxTree(configureMethodSymbol);
            var startUpDocumentId = workspace.CurrentSolution.GetDocumentId(startUpSyntaxTree);
            // The document is resolved from the tree of the Configure implementation, so the using
            // directives land in that class's file.
            var startUpDocument = workspace.CurrentSolution.GetDocument(startUpSyntaxTree);

            var documentEditor = await DocumentEditor.CreateAsync(startUpDocument);
            ReplaceMethodImplementation(documentEditor, replacements);

            var compilationUnitSyntax = (CompilationUnitSyntax)Formatter.Format(documentEditor.GetChangedRoot(), workspace);
            // Usings are added after formatting and without checking existing directives, so one
            // already present is added again.
            compilationUnitSyntax = compilationUnitSyntax
                .AddUsings(directives)
                .WithTrailingTrivia(SyntaxFactory.ElasticCarriageReturnLineFeed);

            var changedSolution = workspace.CurrentSolution.WithDocumentSyntaxRoot(startUpDocumentId, compilationUnitSyntax);
            await threadingService.SwitchToUiThreadAsync();
            workspace.TryApplyChanges(changedSolution);
        }


        private async Task AddOptionsCallToDotvvmStartupClassAsync(string optionName, CompilationTypeFinder typeFinder, Project roslynProject) {
            var foundType = EnsureIDotvvmStartupTypeSymbol(typeFinder);

            var configureMethodInterface = EnsureInterfaceConfigureMethodSymbol(foundType);
            var configureMethodSymbol = await this.EnsureConfigureMethodImplementationSymbolInProjectAsync(configureMethodInterface, roslynProject);

            // The implementing class must also declare ConfigureServices, where the options call
            // goes; otherwise an exception is thrown. The edited tree is the one declaring
            // Configure.
            var replaceableMethodSymbol = configureMethodSymbol.ContainingType
                .GetMembers("ConfigureServices").OfType<IMethodSymbol>().SingleOrDefault()
                ?? throw new Exception(configureMethodSymbol.ContainingType.Name + ".ConfigureServices was not found in the solution.");

            // The option call is made on the "options" receiver with no arguments.
            var methodCallExpression = codeGenerator.CreateMethodCall(optionName, (string[])null, null, new[] { "options" });

            var replacements = new Dictionary<IMethodSymbol, ExpressionSyntax> {
                [replaceableMethodSymbol] = methodCallExpression
            };

            // The tree comes from the Configure implementation, while the edited method is
            // ConfigureServices. This works because the exception above ensures both are members
            // of the same type.
            var startUpSyntaxTree = EnsureSyntaxTree(configureMethodSymbol);
            var startUpDocumentId = workspace.CurrentSolution.GetDocumentId(startUpSyntaxTree);
            var startUpDocument = workspace.CurrentSolution.GetDocument(startUpSyntaxTree);

            var documentEditor = await DocumentEditor.CreateAsync(startUpDocument);
            ReplaceMethodImplementation(documentEditor, replacements);

            var compilationUnitSyntax = (CompilationUnitSyntax)Formatter.Format(documentEditor.GetChangedRoot(), workspace);
            var changedSolution = workspace.CurrentSolution.WithDocumentSyntaxRoot(startUpDocumentId, compilationUnitSyntax);
            await threadingService.SwitchToUiThreadAsync();
            workspace.TryApplyChanges(changedSolution);
        }

        /// <summary>
        /// Only the first declaring reference is used. When that syntax is not a method
        /// declaration, SyntaxNotFoundException is thrown.
        /// </summary>
        private MethodDeclarationSyntax EnsureMethodDeclarationSyntax(IMethodSymbol method) {
            return method.DeclaringSyntaxReferences.FirstOrDefault().GetSyntax().As<MethodDeclarationSyntax>()
                ?? throw new SyntaxNotFoundException($"Declaration of {method} method was not found.");
        }

        private TypeDeclarationSyntax EnsureTypeDeclarationSyntax(ITypeSymbol type) {
            return type.DeclaringSyntaxReferences.FirstOrDefault().GetSyntax().As<TypeDeclarationSyntax>()
                ?? throw new SyntaxNotFoundException($"Declaration of {type} method was not found.");
        }


        /// <summary>
        /// Resolves the interface method IDotvvmStartup.Configure and then its single
        /// implementation inside the given project.
        /// </summary>
        private async Task<IMethodSymbol> FindConfigureMethodImplementationAsync(
            CompilationTypeFinder typeFinder, Project roslynProject) {
            var foundType = EnsureIDotvvmStartupTypeSymbol(typeFinder);
            var configureMethodSymbol = EnsureInterfaceConfigureMethodSymbol(foundType);

            return await this.EnsureConfigureMethodImplementationSymbolInProjectAsync(configureMethodSymbol, roslynProject);
        }

        /// <summary>
        /// Symbols that come only from metadata have no declaring references, so they lead to the
        /// exception here.
        /// </summary>
        private SyntaxTree EnsureSyntaxTree(IMethodSymbol methodSymbol) {
            var startUpSyntaxTree = methodSymbol.DeclaringSyntaxReferences.FirstOrDefault()?.SyntaxTree;

            if (startUpSyntaxTree == null) {
                throw new Exception($"{methodSymbol} body could not be located.");
            }

            return startUpSyntaxTree;
        }

        /// <summary>
        /// The search is limited to the one project. Two classes implementing Configure in that
        /// project give a count of 2 and throw, and implementations in other projects are ignored.
        /// </summary>
        private async Task<IMethodSymbol> EnsureConfigureMethodImplementationSymbolInProjectAsync(IMethodSymbol configureMethodSymbol, Project containingProject) {
            var solution = containingProject.Solution;
            var implementations = (await 
                SymbolFinder.FindImplementationsAsync(configureMethodSymbol, 
                    solution, ImmutableHashSet.ToImmutableHashSet(new [] { containingProject })))
                .OfType<IMethodSymbol>().ToList();

            if (implementations.Count == 0) {
                throw new Exception("IDotvvmStartup.Configure implementation was not found in current project.");
            }

            if (implementations.Count > 1)
            {
                throw new Exception("there are multiple implementations of IDotvvmStartup.Configure in current project.");
            }

            return implementations.First();
        }

        /// <summary>
        /// IDotvvmStartup is located through its CLR type and mapped to the matching symbol in the
        /// compilation.
        /// </summary>
        private static ITypeSymbol EnsureIDotvvmStartupTypeSymbol(CompilationTypeFinder typeFinder) {
            return typeFinder.FindType(typeof(IDotvvmStartup))
                        ?.Symbol ?? throw new Exception("IDotvvmStartup was not found in the solution.");
        }

        /// <summary>
        /// Unlike the Configure lookup, this returns null when the member is absent, which lets the
        /// Startup flow fall back to Configure.
        /// </summary>
        private static IMethodSymbol EnsureInterfaceConfigurationMethodSymbol(ITypeSymbol typeSymbol, string methodName) {
            return typeSymbol.GetMember<IMethodSymbol>(methodName, BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// Only a public instance member named Configure qualifies. Anything else throws.
        /// </summary>
        private static IMethodSymbol EnsureInterfaceConfigureMethodSymbol(ITypeSymbol typeSymbol) {
            return typeSymbol.GetMember<IMethodSymbol>("Configure", BindingFlags.Instance | BindingFlags.Public)
                ?? throw new Exception(typeSymbol.Name + ".ConfigureServices was not found in the solution.");
        }

        /// <summary>
        /// The dialog's ProjectInfo decides the directory. An empty info gives null, while a
        /// directory "/src/Web" and "Startup.cs" give "/src/Web/Startup.cs". The file's existence
        /// is not checked.
        /// </summary>
        private string? GetClassFilePath(string classFileName) {
            var projectInfo = dialogsHelper.GetDialogValue<ProjectInfo>(DialogsGuid.ProjectInfoManageDotvvm);
            return projectInfo.IsEmpty() ? null : Path.Combine(projectInfo.ProjectDirectory, classFileName);
        }
    }

}
