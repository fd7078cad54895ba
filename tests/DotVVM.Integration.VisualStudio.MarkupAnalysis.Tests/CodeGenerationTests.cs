/*
 * Exercises RoslynCodeGenerator edits on the single C# document of an EngineHost that holds the
 * sample view model, a startup class and a markup control. Roslyn syntax trees are immutable, so
 * every call returns a new CompilationUnitSyntax. The test threads root through the member edits
 * and then starts again from the unedited root for the DotVVM property and the registration.
 * Swapping the edited tree into the compilation confirms that the output still compiles.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Xunit;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Tests
{
    public class CodeGenerationTests
    {
        /// <summary>
        /// Counter derives from DotvvmMarkupControl for the DotVVM property case, and Configure's
        /// parameter is named config, which the expected registration statement uses.
        /// </summary>
        private const string Startup = @"
namespace App
{
    public class DotvvmStartup
    {
        public void Configure(DotVVM.Framework.Configuration.DotvvmConfiguration config, string applicationPath)
        {
        }
    }

    public class Counter : DotVVM.Framework.Controls.DotvvmMarkupControl
    {
    }
}";

        [Fact]
        public async Task MembersRegistrationsAndUsingsAreGenerated()
        {
            using (var host = new EngineHost(Samples.ViewModel + Startup))
            {
                var generator = new RoslynCodeGenerator();
                // Single holds because the host puts Samples.ViewModel and Startup together into
                // one document.
                var document = host.RoslynProject.Documents.Single();
                var compilation = await host.RoslynProject.GetCompilationAsync();
                var root = (CompilationUnitSyntax)await document.GetSyntaxRootAsync();
                var viewModel = compilation.GetTypeByMetadataName("App.ViewModel");

                // a property of a type from another namespace brings its using along
                root = generator.AddProperty(host.Workspace, root, viewModel, compilation.GetTypeByMetadataName("System.Text.StringBuilder"), "Log", access: AccessKind.Public);
                // Int32 comes from GetSpecialType, so the parameter prints with the keyword alias,
                // as "int count".
                root = generator.AddMethod(host.Workspace, root, viewModel, compilation.GetSpecialType(SpecialType.System_Void), "Reset", access: AccessKind.Public,
                    arguments: new Dictionary<string, ITypeSymbol> { ["count"] = compilation.GetSpecialType(SpecialType.System_Int32) });
                // StringBuilder lives in System.Text; the generator adds that using and writes the
                // type by its short name, as the next assertion expects.
                Assert.Contains(root.Usings, u => u.Name.ToString() == "System.Text");
                var vmClass = root.DescendantNodes().OfType<ClassDeclarationSyntax>().Single(c => c.Identifier.Text == "ViewModel");
                Assert.Contains(vmClass.Members.OfType<PropertyDeclarationSyntax>(), p => p.Identifier.Text == "Log" && p.Type.ToString() == "StringBuilder");
                var reset = vmClass.Members.OfType<MethodDeclarationSyntax>().Single(m => m.Identifier.Text == "Reset");
                Assert.Equal("int count", reset.ParameterList.Parameters.Single().ToString());

                // the edited file still compiles
                var edited = compilation.ReplaceSyntaxTree(compilation.SyntaxTrees.Single(), CSharpSyntaxTree.ParseText(root.ToFullString()));
                // Only errors fail the check; warnings in the edited tree are allowed.
                Assert.Empty(edited.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error));

                // a member of that name exists already
                Assert.Throws<MemberWithSameIdentifierAlreadyExistsException>(() =>
                    generator.AddProperty(host.Workspace, root, viewModel, compilation.GetSpecialType(SpecialType.System_Int32), "Count"));

                // a DotVVM property on a markup control
                var original = (CompilationUnitSyntax)await document.GetSyntaxRootAsync();
                // The target class is given by name rather than by symbol, and "Step" yields both
                // a StepProperty field and a Step property.
                var withProperty = generator.AddDotvvmProperty(host.Workspace, original, "Counter", "Step", compilation.GetSpecialType(SpecialType.System_Int32));
                var counter = withProperty.DescendantNodes().OfType<ClassDeclarationSyntax>().Single(c => c.Identifier.Text == "Counter");
                // NormalizeWhitespace makes the comparison independent of the generator's
                // formatting; the registration uses Counter as owner and default(int) as its
                // default.
                Assert.Equal("public readonly static DotvvmProperty StepProperty = DotvvmProperty.Register<int, Counter>(c => c.Step, default(int));",
                    counter.Members.OfType<FieldDeclarationSyntax>().Single().NormalizeWhitespace().ToString());
                var step = counter.Members.OfType<PropertyDeclarationSyntax>().Single().NormalizeWhitespace();
                Assert.Contains("GetValue<int>(StepProperty)", step.ToString());
                Assert.Contains("SetValue(StepProperty, value)", step.ToString());

                // the markup control registration in the startup
                var configure = (IMethodSymbol)compilation.GetTypeByMetadataName("App.DotvvmStartup").GetMembers("Configure").Single();
                // Configure starts with an empty body, so Single below proves exactly one
                // statement was added, built from the parameter name and the three strings.
                var registered = generator.AddMarkupWithCodeRegistrationStatement(host.Workspace, original, configure, "cc", "Counter", "Controls/Counter.dotcontrol");
                var body = registered.DescendantNodes().OfType<MethodDeclarationSyntax>().Single(m => m.Identifier.Text == "Configure").Body;
                Assert.Equal("config.Markup.AddMarkupControl(\"cc\", \"Counter\", \"Controls/Counter.dotcontrol\");", body.Statements.Single().ToString());
            }
        }
    }
}
