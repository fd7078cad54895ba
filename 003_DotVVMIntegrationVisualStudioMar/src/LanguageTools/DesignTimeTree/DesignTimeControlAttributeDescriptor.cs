/*
 * An abstract base describing a control attribute at design time. It holds the name, the declaring
 * and value types as design-time descriptors, markup options, data-context attributes, attached
 * and obsolete markers, and the Roslyn field and property symbols passed in. It implements
 * IControlAttributeDescriptor by exposing the typed descriptors through the interface's
 * ITypeDescriptor members, and subclasses supply the markup names.
 */
using System;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.Common.Exceptions;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public abstract class DesignTimeControlAttributeDescriptor : IControlAttributeDescriptor
    {
        public string Name { get; }
        public IFieldSymbol RoslynFieldSymbol { get;  }
        public IPropertySymbol RoslynPropertySymbol { get;  }
        public DesignTimeTypeDescriptor DeclaringType { get; }
        public DesignTimeTypeDescriptor PropertyType { get; }
        public MarkupOptionsAttribute MarkupOptions { get; }
        public DataContextChangeAttribute[] DataContextChangeAttributes { get; }
        public DataContextStackManipulationAttribute DataContextManipulationAttribute { get; }
        public AttachedPropertyAttribute AttachedPropertyAttribute { get; }
        public ObsoleteAttribute ObsoleteAttribute { get; }
        /// <summary>
        /// Explicit implementations let interface callers see ITypeDescriptor while code here keeps
        /// the DesignTimeTypeDescriptor type.
        /// </summary>
        ITypeDescriptor IControlAttributeDescriptor.DeclaringType => DeclaringType;
        ITypeDescriptor IControlAttributeDescriptor.PropertyType => PropertyType;
        /// <summary>
        /// Whether the attribute is attached depends only on whether an AttachedPropertyAttribute
        /// was supplied.
        /// </summary>
        public bool IsAttachedProperty => AttachedPropertyAttribute != null;

        /// <summary>
        /// Stores every argument as given, without null checks; all properties are get-only, so the
        /// values stay fixed after construction.
        /// </summary>
        protected DesignTimeControlAttributeDescriptor(string name, DesignTimeTypeDescriptor declaringType,
            DesignTimeTypeDescriptor propertyType, MarkupOptionsAttribute markupOptions,
            DataContextChangeAttribute[] dataContextChangeAttributes, DataContextStackManipulationAttribute dataContextManipulationAttribute,
            AttachedPropertyAttribute attachedPropertyAttribute, ObsoleteAttribute obsoleteAttribute, IFieldSymbol roslynFieldSymbol, IPropertySymbol roslynPropertySymbol)
        {
            this.Name = name;
            this.DeclaringType = declaringType;
            this.PropertyType = propertyType;
            this.MarkupOptions = markupOptions;
            this.DataContextChangeAttributes = dataContextChangeAttributes;
            this.DataContextManipulationAttribute = dataContextManipulationAttribute;
            this.AttachedPropertyAttribute = attachedPropertyAttribute;
            this.ObsoleteAttribute = obsoleteAttribute;
            RoslynFieldSymbol = roslynFieldSymbol;
            RoslynPropertySymbol = roslynPropertySymbol;
        }

        /// <summary>
        /// Each subclass supplies the names under which this attribute can appear in markup.
        /// </summary>
        public abstract string[] GetPossibleMarkupNames();
    }
}
