// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls;

namespace DotVVM.Framework.Compilation.ControlTree
{
    /// <summary>Finds controls, properties and binding kinds by their markup names.</summary>
    public interface IControlResolver
    {
        IControlResolverMetadata ResolveControl(string tagPrefix, string tagName, out object[] activationParameters);
        IControlResolverMetadata ResolveControl(IControlType controlType);
        IControlResolverMetadata ResolveControl(ITypeDescriptor controlType);
        BindingParserOptions ResolveBinding(string bindingType);
        IPropertyDescriptor FindProperty(IControlResolverMetadata controlMetadata, string name, MappingMode requiredMode = MappingMode.Exclude);
        IControlResolverMetadata BuildControlMetadata(IControlType type);
    }

    /// <summary>
    /// Resolves markup names through the markup configuration: a tag without prefix is an HTML element
    /// (HtmlGenericControl, with the tag name as its activation parameter); a prefixed tag is looked up in the
    /// registered control rules (markup controls by Src, code controls by namespace and assembly).
    /// Metadata is built once per control type.
    /// </summary>
    public abstract class ControlResolverBase : IControlResolver
    {
        private readonly DotvvmMarkupConfiguration configuration;

        private readonly ConcurrentDictionary<IControlType, IControlResolverMetadata> metadataCache = new ConcurrentDictionary<IControlType, IControlResolverMetadata>();

        private static readonly Dictionary<string, Type> bindingTypes = new Dictionary<string, Type>(StringComparer.Ordinal)
        {
            ["value"] = typeof(ValueBindingExpression),
            ["command"] = typeof(CommandBindingExpression),
            ["staticCommand"] = typeof(StaticCommandBindingExpression),
            ["controlCommand"] = typeof(ControlCommandBindingExpression),
            ["controlProperty"] = typeof(ControlPropertyBindingExpression),
            ["resource"] = typeof(ResourceBindingExpression),
        };

        protected ControlResolverBase(DotvvmMarkupConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>Null when no control is registered under the name.</summary>
        public virtual IControlResolverMetadata ResolveControl(string tagPrefix, string tagName, out object[] activationParameters)
        {
            activationParameters = null;
            if (string.IsNullOrEmpty(tagPrefix))
            {
                activationParameters = new object[] { tagName };
                return ResolveControl(new ResolvedTypeDescriptor(typeof(HtmlGenericControl)));
            }

            var controlType = FindControlType(tagPrefix, tagName);
            return controlType == null ? null : ResolveControl(controlType);
        }

        public virtual IControlResolverMetadata ResolveControl(IControlType controlType)
            => controlType == null ? null : metadataCache.GetOrAdd(controlType, BuildControlMetadata);

        public abstract IControlResolverMetadata ResolveControl(ITypeDescriptor controlType);

        public abstract IControlResolverMetadata BuildControlMetadata(IControlType type);

        public abstract IEnumerable<(string tagPrefix, string tagName, IControlType type)> EnumerateControlTypes();

        /// <summary>Maps a binding name to its binding class; throws for an unknown name.</summary>
        public virtual BindingParserOptions ResolveBinding(string bindingType)
        {
            if (bindingType != null && bindingTypes.TryGetValue(bindingType, out var type))
                return new BindingParserOptions(type);
            throw new NotSupportedException($"The binding '{bindingType}' is not supported.");
        }

        /// <summary>Goes through the control rules with the prefix in configuration order; the first match wins.</summary>
        protected virtual IControlType FindControlType(string tagPrefix, string tagName)
        {
            foreach (var rule in configuration.Controls.Where(r => string.Equals(r.TagPrefix, tagPrefix, StringComparison.OrdinalIgnoreCase)))
            {
                IControlType type = null;
                if (!string.IsNullOrEmpty(rule.Src))
                {
                    if (string.Equals(rule.TagName, tagName, StringComparison.OrdinalIgnoreCase))
                        type = FindMarkupControl(rule.Src);
                }
                else if (!string.IsNullOrEmpty(rule.Namespace) && (rule.TagName == null || string.Equals(rule.TagName, tagName, StringComparison.OrdinalIgnoreCase)))
                {
                    type = FindCompiledControl(tagPrefix, tagName, rule.Namespace, rule.Assembly);
                }
                if (type != null) return type;
            }

            // names written in another letter case, or a control's alternative names
            return EnumerateControlTypes().FirstOrDefault(c => string.Equals(c.tagPrefix, tagPrefix, StringComparison.OrdinalIgnoreCase)
                && (string.Equals(c.tagName, tagName, StringComparison.OrdinalIgnoreCase)
                    || (c.type?.AlternativeNames?.Any(a => string.Equals(a, tagName, StringComparison.OrdinalIgnoreCase)) ?? false))).type;
        }

        protected abstract IControlType FindCompiledControl(string tagPrefix, string tagName, string namespaceName, string assemblyName);

        protected abstract IControlType FindMarkupControl(string file);

        /// <summary>
        /// A property of the control by name, else a property group member by prefix, else a global (attached)
        /// property "Type.Name". The property must allow the required mapping mode. Null when nothing matches.
        /// </summary>
        public virtual IPropertyDescriptor FindProperty(IControlResolverMetadata controlMetadata, string name, MappingMode requiredMode = MappingMode.Exclude)
        {
            if (controlMetadata == null || string.IsNullOrEmpty(name)) return null;

            var property = controlMetadata.AllProperties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (property == null && controlMetadata.PropertyGroups != null)
            {
                foreach (var group in controlMetadata.PropertyGroups)
                {
                    var prefix = group.Prefix ?? "";
                    if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && name.Length > prefix.Length
                        && (prefix.Length > 0 || !name.Contains(".")))
                    {
                        property = group.PropertyGroup.GetDotvvmProperty(name.Substring(prefix.Length));
                        if (property != null) break;
                    }
                }
            }
            if (property == null && name.Contains("."))
            {
                property = FindGlobalPropertyOrGroup(name, requiredMode);
            }

            if (property != null && requiredMode != MappingMode.Exclude && property.MarkupOptions != null
                && (property.MarkupOptions.MappingMode & requiredMode) == 0)
                return null;
            return property;
        }

        protected abstract IPropertyDescriptor FindGlobalPropertyOrGroup(string name, MappingMode requiredMode);
    }
}
