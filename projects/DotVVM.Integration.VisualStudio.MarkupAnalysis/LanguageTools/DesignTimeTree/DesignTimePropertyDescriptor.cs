/*
 * Describes a single control property at design time, adding markup-related flags to the shared
 * base and choosing which Roslyn symbol represents the property. Identity rests on FullName alone,
 * which Equals, GetHashCode and ToString all use.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DotVVM.Framework.Utils;
using DotVVM.Framework.ViewModel;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using static DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn.RoslynExtensions;


namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    [DebuggerDisplay("{debugView,nq}")]
    public sealed class DesignTimePropertyDescriptor : DesignTimePropertyDescriptorBase
    {
        /// <summary>
        /// True for any property type assignable to ITemplate.
        /// </summary>
        public bool IsTemplate => this.PropertyType.IsAssignableTo(typeof(ITemplate));

        /// <summary>
        /// new hides the base members and reads the values directly from the markup options
        /// attribute.
        /// </summary>
        new public bool AllowBinding => MarkupOptions.AllowBinding;

        new public bool AllowHardCodedValue => MarkupOptions.AllowHardCodedValue;

        /// <summary>
        /// A template property counts as an element even without the Element mapping flag.
        /// </summary>
        public bool IsElement => MarkupOptions.MappingMode.HasFlag(MappingMode.Element) || IsTemplate;

        /// <summary>
        /// Checks every interface the property type implements for IControlWithHtmlAttributes.
        /// </summary>
        public bool AllowHtmlContent => PropertyType.Symbol.AllInterfaces.Any(i => i.EqualTo(typeof(IControlWithHtmlAttributes)));

        public DesignTimePropertyDescriptor(string name, DesignTimeTypeDescriptor declaringType, DesignTimeTypeDescriptor propertyType,
            MarkupOptionsAttribute markupOptions, DataContextChangeAttribute[] dataContextChangeAttributes, DataContextStackManipulationAttribute dataContextManipulationAttribute,
            AttachedPropertyAttribute attachedPropertyAttribute = null, ObsoleteAttribute obsoleteAtrribute = null, IFieldSymbol roslynFieldSymbol = null, IPropertySymbol roslynPropertySymbol = null) : base(name, declaringType, propertyType,
            markupOptions, dataContextChangeAttributes, dataContextManipulationAttribute,
            attachedPropertyAttribute, obsoleteAtrribute, roslynFieldSymbol, roslynPropertySymbol)
        {
        }

        public ISymbol GetRepresentativeSymbol()
        {
            if (RoslynFieldSymbol == null) return RoslynPropertySymbol;   // there will always be at least one symbol so if this is null, we good
            if (RoslynPropertySymbol == null) return RoslynFieldSymbol;
            // Picks the symbol whose documentation XML is longer; on a tie the field is returned.
            if (RoslynFieldSymbol.GetDocumentationCommentXml().Length >=
              RoslynPropertySymbol.GetDocumentationCommentXml().Length)
            {
                // the field has at least as much documentation, use it
                return RoslynFieldSymbol;
            }
            else
            {
                // property has more documentation
                return RoslynPropertySymbol;
            }
        }

        public override bool Equals(object obj) => Equals(obj as DesignTimePropertyDescriptor);

        public bool Equals(DesignTimePropertyDescriptor property)
        {
            if (property is null)
            {
                return false;
            }

            // Optimization for a common success case.
            if (ReferenceEquals(this, property))
            {
                return true;
            }

            // Descriptors with the same declaring type name and property name are equal even when
            // their Roslyn symbols differ.
            return property.FullName == this.FullName;
        }

        public override int GetHashCode() => FullName.GetHashCode();

        public override string ToString() => FullName;

        /// <summary>
        /// An attached property is written with its declaring type, as in Type.Name, and any other
        /// property by its bare Name.
        /// </summary>
        public override string[] GetPossibleMarkupNames() => new string[] { IsAttachedProperty ? FullName : Name };

        /// <summary>
        /// Shown in the debugger through the DebuggerDisplay attribute on the class.
        /// </summary>
        private string debugView => FullName + " : " + PropertyType.Name;
    }
}
