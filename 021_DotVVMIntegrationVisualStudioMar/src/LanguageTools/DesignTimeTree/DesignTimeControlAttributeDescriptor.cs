/*
 * Base for design-time descriptors of control properties, built from Roslyn symbols rather than
 * reflection. The first constructor takes raw Roslyn attribute data. It builds type descriptors,
 * instantiates the data-context attributes and reads MarkupOptions from named arguments. The
 * second constructor takes values that are already prepared. Both reject data-context change
 * attributes combined with a stack manipulation attribute. The static helpers map a field such as
 * "TextProperty" to its attached CLR property "Text" and merge both members' attributes.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using Microsoft.CodeAnalysis;
using System.Reflection;
using JetBrains.Annotations;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public abstract class DesignTimeControlAttributeDescriptor : IControlAttributeDescriptor
    {
	    /// <summary>
	    /// Suffixes that GetName strips from field names to get the markup name.
	    /// </summary>
	    public static class FieldSuffix
	    {
	        public const string Property = "Property";
            public const string GroupDescriptor = "GroupDescriptor";
	    }

        public string Name { get; }
        [CanBeNull]
        public IFieldSymbol RoslynFieldSymbol { get; protected set; }
        [CanBeNull]
        public IPropertySymbol RoslynPropertySymbol { get; protected set; }

        public DesignTimeTypeDescriptor DeclaringType { get; }
        public DesignTimeTypeDescriptor PropertyType { get; }
        public MarkupOptionsAttribute MarkupOptions { get; }
        public DataContextChangeAttribute[] DataContextChangeAttributes { get; }
        public DataContextStackManipulationAttribute DataContextManipulationAttribute { get; }

        /// <summary>
        /// Explicit interface members expose the concrete descriptors as ITypeDescriptor.
        /// </summary>
        ITypeDescriptor IControlAttributeDescriptor.DeclaringType => DeclaringType;
        ITypeDescriptor IControlAttributeDescriptor.PropertyType => PropertyType;


        protected DesignTimeControlAttributeDescriptor(string name, ImmutableArray<AttributeData> attributes, ITypeSymbol propertyType, ITypeSymbol declaringType)
        {
            Name = name;

            DeclaringType = new DesignTimeTypeDescriptor(declaringType);
            PropertyType = new DesignTimeTypeDescriptor(propertyType);
            DataContextChangeAttributes = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<DataContextChangeAttribute>(attributes);
            // Only the first stack manipulation attribute is kept.
            DataContextManipulationAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<DataContextStackManipulationAttribute>(attributes).FirstOrDefault();
            // A property may either change the data context or manipulate the stack, not both. The
            // exception message names the declaring type.
            if(DataContextManipulationAttribute != null && DataContextChangeAttributes.Any())
            {
                throw new ArgumentException($"{nameof(DataContextChangeAttributes)} and {nameof(DataContextManipulationAttribute)} can not be set both at property '{DeclaringType.FullName}'.");
            }
			
            MarkupOptions = LoadMarkupOptions(attributes);
            // A non-empty Name in MarkupOptions overrides the name passed in, so
            // [MarkupOptions(Name = "x")] yields "x".
            if(!string.IsNullOrEmpty(MarkupOptions.Name))
            {
                Name = MarkupOptions.Name;
            }
        }

        /// <summary>
        /// This constructor keeps the given name even when moa carries a Name.
        /// </summary>
        protected DesignTimeControlAttributeDescriptor(string name, DataContextChangeAttribute[] dccas, DataContextStackManipulationAttribute dcsma, MarkupOptionsAttribute moa, DesignTimeTypeDescriptor propertyType, DesignTimeTypeDescriptor declaringType)
        {
            Name = name;
            DeclaringType = declaringType;
            PropertyType = propertyType;
            DataContextChangeAttributes = dccas;
            DataContextManipulationAttribute = dcsma;
            if(DataContextManipulationAttribute != null && DataContextChangeAttributes.Any())
            {
                throw new ArgumentException($"{nameof(DataContextChangeAttributes)} and {nameof(DataContextManipulationAttribute)} can not be set both at property '{DeclaringType.FullName}'.");
            }
            MarkupOptions = moa;
        }

        /// <summary>
        /// Only named arguments of the first MarkupOptions attribute are read. An absent or
        /// mistyped argument takes its default: AllowBinding true, AllowHardCodedValue true,
        /// Required false, MappingMode Attribute and Name null. For example,
        /// [MarkupOptions(Required = true)] yields Required true with all other values at their
        /// defaults. Without the attribute, the result is a fresh MarkupOptionsAttribute.
        /// </summary>
        private static MarkupOptionsAttribute LoadMarkupOptions(ImmutableArray<AttributeData> attributes)
        {
            var result = new MarkupOptionsAttribute();
            var markp = attributes.FirstOrDefault(a => a.AttributeClass.EqualTo(typeof(MarkupOptionsAttribute)));
            if(markp != null)
            {
                result.AllowBinding = markp.NamedArguments.Where(a => a.Key == "AllowBinding").Select(a => a.Value.Value as bool?).FirstOrDefault() ?? true;
                result.AllowHardCodedValue = markp.NamedArguments.Where(a => a.Key == "AllowHardCodedValue").Select(a => a.Value.Value as bool?).FirstOrDefault() ?? true;
                result.Required = markp.NamedArguments.Where(a => a.Key == "Required").Select(a => a.Value.Value as bool?).FirstOrDefault() ?? false;
                // The argument is read as an int and cast to MappingMode. A value of any other
                // type falls back to Attribute.
                result.MappingMode = (MappingMode?)markp.NamedArguments.Where(a => a.Key == "MappingMode").Select(a => a.Value.Value as int?).FirstOrDefault() ?? MappingMode.Attribute;
                result.Name = markp.NamedArguments.Where(a => a.Key == "Name").Select(a => a.Value.Value as string).FirstOrDefault();
            }
            return result;
        }

        /// <summary>
        /// The suffix check is ordinal and case-sensitive. With suffix "Property", the name
        /// "TextProperty" becomes "Text", while "Text" is returned unchanged.
        /// </summary>
        protected static string GetName(IFieldSymbol field, string suffix)
        {
            var originalName = field.Name;
            if(!originalName.EndsWith(suffix, StringComparison.Ordinal))
                return originalName;
            return originalName.Substring(0, originalName.Length - suffix.Length);
        }

        /// <summary>
        /// Attributes on the field come first, followed by those of the matching property, so
        /// attributes placed on either member apply.
        /// </summary>
        protected static ImmutableArray<AttributeData> GetAllApplicableAttributes(IFieldSymbol field, string fieldSuffix)
        {
            var attributes = field.GetAttributes();

            var prop = GetAttachedProperty(field, fieldSuffix);
            // No matching property means only the field's own attributes are used.
            if(prop == null)
                return attributes;
            return attributes = attributes.AddRange(prop.GetAttributes());
        }

        /// <summary>
        /// Looks for a public instance property on the field's containing type whose name is the
        /// field name without the suffix.
        /// </summary>
        protected static IPropertySymbol GetAttachedProperty(IFieldSymbol field, string fieldSuffix)
        {
            return field.ContainingType.GetMember<IPropertySymbol>(GetName(field, fieldSuffix), BindingFlags.Instance | BindingFlags.Public);
        }
    }
}
