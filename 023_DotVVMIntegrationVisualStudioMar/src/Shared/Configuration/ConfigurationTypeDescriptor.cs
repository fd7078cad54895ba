/*
 * Describes a type only by four strings (name, namespace, assembly and full name), stored exactly
 * as passed to the constructor, for places that need an ITypeDescriptor. Every member of the
 * interface that compares or inspects types throws NotSupportedException. Callers may read the
 * names but must not ask it about assignability, equality, element, property or generic types.
 */
using System;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Configuration
{
    public class ConfigurationTypeDescriptor : ITypeDescriptor
    {
        /// <summary>
        /// Comparison with another descriptor is unsupported in each direction, and so is the
        /// equality check.
        /// </summary>
        public bool IsAssignableTo(ITypeDescriptor typeDescriptor)
        {
            throw new NotSupportedException();
        }

        public bool IsAssignableFrom(ITypeDescriptor typeDescriptor)
        {
            throw new NotSupportedException();
        }

        public ControlMarkupOptionsAttribute GetControlMarkupOptionsAttribute()
        {
            throw new NotSupportedException();
        }

        public bool IsEqualTo(ITypeDescriptor other)
        {
            throw new NotSupportedException();
        }

        public ITypeDescriptor TryGetArrayElementOrIEnumerableType()
        {
            throw new NotSupportedException();
        }

        public ITypeDescriptor TryGetPropertyType(string propertyName)
        {
            throw new NotSupportedException();
        }

        public ITypeDescriptor MakeGenericType(params ITypeDescriptor[] typeArguments)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Values are kept without checks, so null or empty strings pass straight to the
        /// properties.
        /// </summary>
        public ConfigurationTypeDescriptor(string name, string @namespace, string assembly, string fullName)
        {
            Name = name;
            Namespace = @namespace;
            Assembly = assembly;
            FullName = fullName;
        }

        public string Name { get; }
        public string Namespace { get; }
        public string Assembly { get; }
        public string FullName { get; }
    }
}
