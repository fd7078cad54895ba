/*
 * Abstract base for the design-time description of a control's property or event, for markup
 * analysis. The constructor stores its arguments in get-only properties, so each descriptor is
 * fixed once built. Explicit interface members expose the design-time type descriptors to code
 * that works through IControlAttributeDescriptor. Derived classes supply only the markup names
 * under which the attribute may appear.
 */
using System;
using System.Collections.Generic;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public abstract class DesignTimeControlAttributeDescriptor : IControlAttributeDescriptor
    {
        /// <summary>
        /// Gets the name of the property/event.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// These are stored as passed, and the constructor does not require either to be non-null.
        /// </summary>
        public IFieldSymbol RoslynFieldSymbol { get; }
        public IPropertySymbol RoslynPropertySymbol { get; }

        public DesignTimeTypeDescriptor DeclaringType { get; }
        /// <summary>
        /// Returns the same object as the public DeclaringType, typed as the interface's
        /// ITypeDescriptor.
        /// </summary>
        ITypeDescriptor IControlAttributeDescriptor.DeclaringType => DeclaringType;

        /// <summary>
        /// Gets whether the attribute is an attached property.
        /// </summary>
        public bool IsAttachedProperty => AttachedPropertyAttribute != null;

        public DesignTimeTypeDescriptor PropertyType { get; }
        /// <summary>
        /// Returns the same object as the public PropertyType, so interface callers and design-time
        /// callers see one descriptor.
        /// </summary>
        ITypeDescriptor IControlAttributeDescriptor.PropertyType => PropertyType;

        public MarkupOptionsAttribute MarkupOptions { get; }
        public DataContextChangeAttribute[] DataContextChangeAttributes { get; }
        public DataContextStackManipulationAttribute DataContextManipulationAttribute { get; }
        /// <summary>
        /// IsAttachedProperty is computed from this value, so passing null in the constructor makes
        /// the descriptor a plain, non-attached attribute.
        /// </summary>
        public AttachedPropertyAttribute AttachedPropertyAttribute { get; }
        public ObsoleteAttribute ObsoleteAttribute { get; }

        public IPropertyDescriptor OwningCapability => throw new NotImplementedException();
        public IEnumerable<IPropertyDescriptor> UsedInCapabilities => throw new NotImplementedException();

        /// <summary>
        /// Each derived descriptor decides which names in markup resolve to this attribute.
        /// </summary>
        public abstract string[] GetPossibleMarkupNames();

        /// <summary>
        /// Assigns every argument unchanged, with no validation or defaults.
        /// </summary>
        protected DesignTimeControlAttributeDescriptor(
            string name,
            DesignTimeTypeDescriptor declaringType,
            DesignTimeTypeDescriptor propertyType,
            MarkupOptionsAttribute markupOptions,
            DataContextChangeAttribute[] dataContextChangeAttributes,
            DataContextStackManipulationAttribute dataContextManipulationAttribute,
            AttachedPropertyAttribute attachedPropertyAttribute,
            ObsoleteAttribute obsoleteAttribute,
            IFieldSymbol roslynFieldSymbol,
            IPropertySymbol roslynPropertySymbol)
        {
            Name = name;
            DeclaringType = declaringType;
            PropertyType = propertyType;
            MarkupOptions = markupOptions;
            DataContextChangeAttributes = dataContextChangeAttributes;
            DataContextManipulationAttribute = dataContextManipulationAttribute;
            AttachedPropertyAttribute = attachedPropertyAttribute;
            ObsoleteAttribute = obsoleteAttribute;
            RoslynFieldSymbol = roslynFieldSymbol;
            RoslynPropertySymbol = roslynPropertySymbol;
        }
    }
}
