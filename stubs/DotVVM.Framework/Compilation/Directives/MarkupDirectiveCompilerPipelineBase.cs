// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;

namespace DotVVM.Framework.Compilation.Directives
{
    /// <summary>
    /// Compiles the directives of a markup file in dependency order: @import first (the others resolve type names
    /// through the imports), then @baseType, @viewModel, @service, @masterPage, @js and @property; every other
    /// directive becomes a plain directive node. The compilers come from the Create* factories.
    /// </summary>
    public abstract class MarkupDirectiveCompilerPipelineBase
    {
        // directive names are grouped case-insensitively under the spelling used here
        private static readonly string[] knownDirectiveNames = { "import", "viewModel", "baseType", "service", "masterPage", "js", "property" };

        public MarkupPageMetadata Compile(DothtmlRootNode dothtmlRoot, string fileName)
        {
            var directivesByName = dothtmlRoot.Directives
                .Where(d => d.NameNode != null)
                .GroupBy(d => knownDirectiveNames.FirstOrDefault(n => string.Equals(n, d.Name, StringComparison.OrdinalIgnoreCase)) ?? d.Name, StringComparer.OrdinalIgnoreCase)
                .ToImmutableDictionary(g => g.Key, g => g.ToImmutableList(), StringComparer.OrdinalIgnoreCase);
            var isMarkupControl = IsMarkupControl(fileName);

            var imports = CreateImportCompiler(directivesByName).Compile();
            var importList = imports.Result;
            var baseType = CreateBaseTypeCompiler(isMarkupControl, directivesByName, importList).Compile();
            var viewModel = CreateViewModelDirectiveCompiler(fileName, directivesByName, importList).Compile();
            var services = CreateServiceCompiler(directivesByName, importList).Compile();
            var masterPage = CreateMasterPageDirectiveCompiler(directivesByName).Compile();
            var viewModules = CreateViewModuleDirectiveCompiler(directivesByName, baseType.Result).Compile();
            var propertyCompiler = CreatePropertyDirectiveCompiler(directivesByName, isMarkupControl, importList, baseType.Result);
            propertyCompiler.GeneratedTypeName = Path.GetFileNameWithoutExtension(fileName ?? "");
            var properties = propertyCompiler.Compile();

            var resolved = new Dictionary<string, ImmutableList<IAbstractDirective>>(StringComparer.OrdinalIgnoreCase);
            void Add(string name, IEnumerable<IAbstractDirective> directives)
            {
                var list = directives.ToImmutableList();
                if (list.Count > 0) resolved[name] = list;
            }
            Add("import", imports.Directives);
            Add("baseType", baseType.Directives);
            Add("viewModel", viewModel.Directives);
            Add("service", services.Directives);
            Add("masterPage", masterPage.Directives);
            Add("js", viewModules.Directives);
            Add("property", properties.Directives);
            foreach (var other in CreateDefaultResolver(directivesByName).ResolveAll(knownDirectiveNames))
                Add(other.Key, other.Value);

            return new MarkupPageMetadata(
                resolved.ToImmutableDictionary(StringComparer.OrdinalIgnoreCase),
                importList,
                masterPage.Result,
                services.Result,
                propertyCompiler.ResultBaseType ?? baseType.Result,
                viewModel.Result,
                properties.Result,
                isMarkupControl);
        }

        protected abstract bool IsMarkupControl(string fileName);

        protected abstract DefaultDirectiveResolver CreateDefaultResolver(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName);

        protected abstract PropertyDeclarationDirectiveCompiler CreatePropertyDirectiveCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName, bool isMarkupControl, ImmutableList<NamespaceImport> imports, ITypeDescriptor baseType);

        protected abstract ViewModuleDirectiveCompiler CreateViewModuleDirectiveCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName, ITypeDescriptor baseType);

        protected abstract BaseTypeDirectiveCompiler CreateBaseTypeCompiler(bool isMarkupControl, ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName, ImmutableList<NamespaceImport> imports);

        protected abstract ServiceDirectiveCompiler CreateServiceCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName, ImmutableList<NamespaceImport> imports);

        protected abstract MasterPageDirectiveCompiler CreateMasterPageDirectiveCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName);

        protected abstract ViewModelDirectiveCompiler CreateViewModelDirectiveCompiler(string fileName, ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName, ImmutableList<NamespaceImport> imports);

        protected abstract ImportDirectiveCompiler CreateImportCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName);
    }
}
