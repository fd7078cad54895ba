// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Collections.Generic;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Controls;

namespace DotVVM.Framework.Compilation.ControlTree
{
    /// <summary>
    /// Metadata of one control type. Properties and property groups are loaded once, on first use, through the
    /// LoadProperties / LoadPropertyGroups hooks; property names are matched case-insensitively.
    /// </summary>
    public abstract class ControlResolverMetadataBase : IControlResolverMetadata
    {
        private readonly IControlType controlType;
        private Dictionary<string, IPropertyDescriptor> properties;
        private List<PropertyGroupMatcher> propertyGroups;

        protected ControlResolverMetadataBase(IControlType controlType)
        {
            this.controlType = controlType;
        }

        public ITypeDescriptor Type => controlType.Type;

        /// <summary>The tag name: the control's primary name, else its class name.</summary>
        public string Name => string.IsNullOrEmpty(controlType.PrimaryName) ? Type.Name : controlType.PrimaryName;

        public bool HasHtmlAttributesCollection => Type.IsAssignableTo(new ResolvedTypeDescriptor(typeof(IControlWithHtmlAttributes)));

        public IEnumerable<IPropertyDescriptor> AllProperties => Properties.Values;

        public IEnumerable<PropertyGroupMatcher> PropertyGroups
        {
            get
            {
                if (propertyGroups == null)
                {
                    var result = new List<PropertyGroupMatcher>();
                    LoadPropertyGroups(result);
                    propertyGroups = result;
                }
                return propertyGroups;
            }
        }

        /// <summary>Content rules of the control class (AllowContent, DefaultContentProperty).</summary>
        public ControlMarkupOptionsAttribute MarkupOptions => Type.GetControlMarkupOptionsAttribute() ?? new ControlMarkupOptionsAttribute();

        public bool IsContentAllowed => MarkupOptions.AllowContent;

        /// <summary>The property that receives the element content, named by the control's markup options.</summary>
        public IPropertyDescriptor DefaultContentProperty
            => MarkupOptions.DefaultContentProperty is string name && TryGetProperty(name, out var property) ? property : null;

        private Dictionary<string, IPropertyDescriptor> Properties
        {
            get
            {
                if (properties == null)
                {
                    var result = new Dictionary<string, IPropertyDescriptor>(StringComparer.OrdinalIgnoreCase);
                    LoadProperties(result);
                    properties = result;
                }
                return properties;
            }
        }

        public bool TryGetProperty(string name, out IPropertyDescriptor value) => Properties.TryGetValue(name, out value);

        public abstract DataContextChangeAttribute[] DataContextChangeAttributes { get; }

        public abstract DataContextStackManipulationAttribute DataContextManipulationAttribute { get; }

        protected abstract void LoadProperties(Dictionary<string, IPropertyDescriptor> result);

        protected abstract void LoadPropertyGroups(List<PropertyGroupMatcher> result);
    }
}
