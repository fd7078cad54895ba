// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;

namespace DotVVM.Framework.Controls
{
    /// <summary>How a control property is written in markup.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class MarkupOptionsAttribute : Attribute
    {
        public string Name { get; set; }
        public bool AllowBinding { get; set; } = true;
        public bool AllowHardCodedValue { get; set; } = true;
        public bool AllowResourceBinding { get; set; } = true;
        public bool AllowValueMerging { get; set; }
        public bool AllowAttributeWithoutValue { get; set; }
        public bool Required { get; set; }
        public MappingMode MappingMode { get; set; } = MappingMode.Attribute;
    }
}
