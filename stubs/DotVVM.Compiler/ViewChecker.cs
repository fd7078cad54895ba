// Stand-in for the framework maker's view compiler: the result for each view, computed from the file with the
// framework's tokenizer, parser and control resolver (the errors the parser records on the nodes, and the elements whose
// control the configuration does not resolve), each an error in the form DotvvmCompilationException is read back in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls;

namespace DotVVM.Compiler
{
    public class ViewChecker
    {
        private static readonly string[] Extensions = { ".dothtml", ".dotmaster", ".dotcontrol" };
        private readonly ControlResolver resolver;
        private readonly string webSitePath;

        public ViewChecker(DotvvmConfiguration configuration, string webSitePath)
        {
            this.webSitePath = webSitePath;
            resolver = new ControlResolver(configuration.Markup, webSitePath);
        }

        /// <summary>The markup files under the web site folder (outside bin and obj), relative to it.</summary>
        public static IEnumerable<string> FindViews(string webSitePath)
            => Directory.GetFiles(webSitePath, "*", SearchOption.AllDirectories)
                .Where(f => Extensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
                .Select(f => f.Substring(webSitePath.TrimEnd('/', '\\').Length + 1))
                .Where(f => !f.StartsWith("bin" + Path.DirectorySeparatorChar) && !f.StartsWith("obj" + Path.DirectorySeparatorChar))
                .OrderBy(f => f, StringComparer.Ordinal);

        /// <summary>{ "Controls": {}, "Errors": [...] } for one file (relative to the web site folder); no errors unless checked.</summary>
        public Dictionary<string, object> Check(string file, bool checkErrors)
        {
            var errors = new List<object>();
            var result = new Dictionary<string, object> { ["Controls"] = new Dictionary<string, object>(), ["Errors"] = errors };
            if (!checkErrors)
                return result;
            var text = File.ReadAllText(Path.Combine(webSitePath, file));
            var tokenizer = new DothtmlTokenizer();
            tokenizer.Tokenize(text);
            var parser = new DothtmlParser();
            parser.Parse(tokenizer.Tokens);

            // Only the errors the parser records on nodes and unresolved prefixed elements are
            // reported here; unknown attributes, bindings and directives go unchecked, which the
            // framework's view compilation would report.
            foreach (var node in parser.Root.EnumerateNodes())
            {
                foreach (var message in node.NodeErrors)
                    errors.Add(Error(message, file, text, node));
                if (node is DothtmlElementNode element && !element.IsClosingTag && !string.IsNullOrEmpty(element.TagPrefix)
                    && resolver.ResolveControl(element.TagPrefix, element.TagName, out _) == null)
                    errors.Add(Error($"The control <{element.FullTagName}> could not be resolved! Make sure that the tag prefix '{element.TagPrefix}' is registered in DotvvmConfiguration.Markup.Controls collection!", file, text, element));
            }
            return result;
        }

        /// <summary>The members DotvvmCompilationException is read back from (line and column 1-based).</summary>
        private static Dictionary<string, object> Error(string message, string file, string text, DothtmlNode node)
        {
            var position = Math.Min(node.StartPosition, text.Length);
            var lineStart = text.LastIndexOf('\n', Math.Max(position - 1, 0)) + 1;
            return new Dictionary<string, object>
            {
                ["ClassName"] = typeof(DotvvmCompilationException).FullName,
                ["Message"] = message,
                ["FileName"] = file.Replace('\\', '/'),
                ["LineNumber"] = text.Take(position).Count(c => c == '\n') + 1,
                ["ColumnNumber"] = position - (position == 0 ? 0 : lineStart) + 1,
            };
        }

        /// <summary>
        /// The framework's control resolver over the web site's loaded assemblies: code controls by namespace and
        /// assembly name, markup controls by their file.
        /// </summary>
        private sealed class ControlResolver : ControlResolverBase
        {
            private readonly DotvvmMarkupConfiguration configuration;
            private readonly string webSitePath;

            public ControlResolver(DotvvmMarkupConfiguration configuration, string webSitePath) : base(configuration)
            {
                this.configuration = configuration;
                this.webSitePath = webSitePath;
            }

            public override IControlResolverMetadata ResolveControl(ITypeDescriptor controlType)
                => ResolveControl(new ControlType(ResolvedTypeDescriptor.ToSystemType(controlType)));

            public override IControlResolverMetadata BuildControlMetadata(IControlType type) => new ControlMetadata(type);

            public override IEnumerable<(string tagPrefix, string tagName, IControlType type)> EnumerateControlTypes()
                => configuration.Controls.Where(c => !string.IsNullOrEmpty(c.Namespace) && !string.IsNullOrEmpty(c.Assembly))
                    .SelectMany(c => LoadAssembly(c.Assembly)?.GetTypes().Where(t => t.Namespace == c.Namespace && IsControl(t))
                        .Select(t => (c.TagPrefix, t.Name, (IControlType)new ControlType(t))) ?? Enumerable.Empty<(string, string, IControlType)>());

            protected override IControlType FindCompiledControl(string tagPrefix, string tagName, string namespaceName, string assemblyName)
            {
                var type = LoadAssembly(assemblyName)?.GetType(namespaceName + "." + tagName, false, true);
                return type != null && IsControl(type) ? new ControlType(type) : null;
            }

            protected override IControlType FindMarkupControl(string file)
                => File.Exists(Path.Combine(webSitePath, file)) ? new ControlType(typeof(DotvvmMarkupControl), file) : null;

            /// <summary>
            /// Returns null for every name, where the framework's resolver looks the name up among
            /// registered attached properties and property groups, so no Type.Property attribute
            /// resolves here.
            /// </summary>
            protected override IPropertyDescriptor FindGlobalPropertyOrGroup(string name, MappingMode requiredMode) => null;

            private static bool IsControl(Type type) => typeof(DotvvmBindableObject).IsAssignableFrom(type) && !type.IsAbstract && type.IsPublic;

            private static Assembly LoadAssembly(string name)
            {
                try
                {
                    return Assembly.Load(name);
                }
                catch (IOException)
                {
                    return null;
                }
            }
        }

        private sealed class ControlType : IControlType
        {
            public ControlType(Type type, string virtualPath = null)
            {
                Type = new ResolvedTypeDescriptor(type);
                VirtualPath = virtualPath;
            }

            public ITypeDescriptor Type { get; }
            public string VirtualPath { get; }
            public ITypeDescriptor DataContextRequirement => null;
            public string PrimaryName => null;
            public string[] AlternativeNames => null;

            public override bool Equals(object obj) => obj is ControlType other && other.Type.FullName == Type.FullName && other.VirtualPath == VirtualPath;
            public override int GetHashCode() => Type.FullName.GetHashCode() ^ (VirtualPath?.GetHashCode() ?? 0);
        }

        /// <summary>The control's properties are its registered DotVVM properties (static fields).</summary>
        private sealed class ControlMetadata : ControlResolverMetadataBase
        {
            private readonly Type type;

            public ControlMetadata(IControlType controlType) : base(controlType)
            {
                type = ResolvedTypeDescriptor.ToSystemType(controlType.Type);
            }

            public override DataContextChangeAttribute[] DataContextChangeAttributes
                => type.GetCustomAttributes<DataContextChangeAttribute>(true).ToArray();

            public override DataContextStackManipulationAttribute DataContextManipulationAttribute
                => type.GetCustomAttribute<DataContextStackManipulationAttribute>(true);

            protected override void LoadProperties(Dictionary<string, IPropertyDescriptor> result)
            {
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).Where(f => f.FieldType == typeof(DotvvmProperty)))
                {
                    var property = (DotvvmProperty)field.GetValue(null);
                    result[property.Name] = property;
                }
            }

            /// <summary>
            /// Left empty, so no control has property groups here, unlike the framework's metadata,
            /// which loads the groups registered for the control.
            /// </summary>
            protected override void LoadPropertyGroups(List<PropertyGroupMatcher> result)
            {
            }
        }
    }
}
