// Stand-in for DotVVM.Framework, written from this project's calls only.
using DotVVM.Framework.Compilation.ControlTree;

namespace DotVVM.Framework.Binding
{
    /// <summary>An attribute-name prefix that maps markup attributes into a property group.</summary>
    public class PropertyGroupMatcher
    {
        public string Prefix { get; }
        public IPropertyGroupDescriptor PropertyGroup { get; }

        public PropertyGroupMatcher(string prefix, IPropertyGroupDescriptor propertyGroup)
        {
            Prefix = prefix;
            PropertyGroup = propertyGroup;
        }
    }
}
