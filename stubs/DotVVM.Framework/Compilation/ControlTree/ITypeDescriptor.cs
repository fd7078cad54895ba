// Stand-in for DotVVM.Framework, written from this project's calls only.
using System.Collections.Generic;

namespace DotVVM.Framework.Compilation.ControlTree
{
    /// <summary>A type as the markup compiler sees it (a runtime Type or a design-time symbol).</summary>
    public interface ITypeDescriptor
    {
        string Name { get; }
        string Namespace { get; }
        string Assembly { get; }
        string FullName { get; }
        string CSharpName { get; }
        string CSharpFullName { get; }
        bool IsGenericTypeDefinition { get; }

        bool IsAssignableTo(ITypeDescriptor typeDescriptor);
        bool IsAssignableFrom(ITypeDescriptor typeDescriptor);
        ControlMarkupOptionsAttribute GetControlMarkupOptionsAttribute();
        bool IsEqualTo(ITypeDescriptor other);
        ITypeDescriptor TryGetArrayElementOrIEnumerableType();
        ITypeDescriptor TryGetPropertyType(string propertyName);
        ITypeDescriptor MakeGenericType(params ITypeDescriptor[] typeArguments);
        IEnumerable<ITypeDescriptor> FindGenericImplementations(ITypeDescriptor genericType);
        ITypeDescriptor[] GetGenericArguments();
    }
}
