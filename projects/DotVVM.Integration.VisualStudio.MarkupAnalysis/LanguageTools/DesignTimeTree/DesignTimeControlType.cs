/*
 * Describes a control type at design time: its design-time type descriptor, an optional data
 * context requirement, markup properties, a virtual path and an error message. The constructor
 * derives whether the type is a CompositeControl and which names it has in markup. Equality and
 * hashing cover only the type symbol, the data context requirement and the virtual path.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimeControlType : IControlType
    {

        public DesignTimeControlType(DesignTimeTypeDescriptor type, DesignTimeTypeDescriptor viewModel = null,
            IReadOnlyList<IPropertyDescriptor> markupProperties = null, string virtualPath = null, string error = null)
        {
            Type = type;
            DataContextRequirement = viewModel;
            // A null list becomes an empty immutable list, so MarkupProperties is never null.
            MarkupProperties = markupProperties ?? new List<IPropertyDescriptor>().ToImmutableList();

            VirtualPath = virtualPath;
            Error = error;

            IsCompositeControl = Type.IsAssignableTo(typeof(CompositeControl));
            
            var markupOptions = type.GetControlMarkupOptionsAttribute();
            // Without a markup options attribute, or when it gives no primary name, the type's own
            // name is used; alternative names default to an empty array.
            PrimaryName = markupOptions?.PrimaryName ?? type.Name;
            AlternativeNames = markupOptions?.AlternativeNames ?? Array.Empty<string>();
            
        }

        public bool IsCompositeControl { get; }
        public DesignTimeTypeDescriptor Type { get; }
        public string VirtualPath { get; }
        public DesignTimeTypeDescriptor DataContextRequirement { get; }
        public string PrimaryName { get; }
        public string[] AlternativeNames { get; }
        public IReadOnlyList<IPropertyDescriptor> MarkupProperties { get; }
        ITypeDescriptor IControlType.Type => Type;
        ITypeDescriptor IControlType.DataContextRequirement => DataContextRequirement;
        public string Error { get; }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Only an object of exactly the same runtime type can be equal, so a subclass instance
            // never equals a base-class instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((DesignTimeControlType)obj);
        }

        /// <summary>
        /// A null DataContextRequirement on this side matches any requirement on the other side;
        /// type symbols are compared with SymbolEqualityComparer.Default.
        /// </summary>
        protected bool Equals(DesignTimeControlType other)
            => (SymbolEqualityComparer.Default.Equals(Type?.Symbol, other?.Type?.Symbol)) && (DataContextRequirement?.IsEqualTo(other.DataContextRequirement) ?? true) && VirtualPath == other.VirtualPath;

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiplications wrap on overflow, and fixed constants are
                // used for parts that are null.
                var hashCode = (Type?.Symbol != null ? SymbolEqualityComparer.Default.GetHashCode(Type.Symbol) : 31212) * 397;
                hashCode = hashCode + (DataContextRequirement?.Symbol?.GetHashCode() ?? 54263312) * 41;
                hashCode = hashCode + (VirtualPath?.GetHashCode() ?? 14512);
                return hashCode;
            }
        }
    }
}
