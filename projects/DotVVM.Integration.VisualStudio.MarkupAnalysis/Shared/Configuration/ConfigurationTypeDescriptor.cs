/*
 * Type descriptor that holds only names (short name, namespace, assembly and full name), all given
 * once to the constructor. Its C# name properties echo Name and FullName. IsGenericTypeDefinition
 * is never set, so it reads false. Every type query (assignability, equality, generics, property
 * and element types, markup options) throws NotSupportedException, so an instance is usable only
 * where names are read.
 */
using System;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Configuration
{
    public class ConfigurationTypeDescriptor : ITypeDescriptor
    {
        public string Name { get; }

        public string Namespace { get; }

        public string Assembly { get; }

        public string FullName { get; }

        /// <summary>
        /// With only names stored there is no type hierarchy, so assignability cannot be answered.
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

        public bool IsEqualTo(Type other)
        {
            throw new NotSupportedException();
        }

        public System.Collections.Generic.IEnumerable<ITypeDescriptor> FindGenericImplementations(ITypeDescriptor genericType)
        {
            throw new NotSupportedException();
        }

        public bool IsGenericTypeDefinition { get; }

        public ITypeDescriptor[] GetGenericArguments()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Both C# name forms reuse the stored names unchanged, so generic or nested types get no
        /// C#-specific spelling.
        /// </summary>
        public string CSharpName { get => Name; }

        public string CSharpFullName => FullName;

        public ConfigurationTypeDescriptor(string name, string @namespace, string assembly, string fullName)
        {
            Name = name;
            Namespace = @namespace;
            Assembly = assembly;
            FullName = fullName;
        }
    }
}
