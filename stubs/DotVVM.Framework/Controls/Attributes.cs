// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;

namespace DotVVM.Framework.Controls
{
    /// <summary>Marks a dictionary property whose entries are written as prefixed attributes.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyGroupAttribute : Attribute
    {
        public string[] Prefixes { get; }
        public Type ValueType { get; set; }

        public PropertyGroupAttribute(params string[] prefixes)
        {
            Prefixes = prefixes;
        }
    }

    /// <summary>Marks a type whose properties are a capability of a composite control.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Parameter | AttributeTargets.Property)]
    public class DotvvmControlCapabilityAttribute : Attribute
    {
    }

    /// <summary>Marks a class that declares (attached) DotVVM properties.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ContainsDotvvmPropertiesAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class HintPathAttribute : Attribute
    {
    }
}
