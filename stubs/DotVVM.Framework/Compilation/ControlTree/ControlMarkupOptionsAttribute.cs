// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;

namespace DotVVM.Framework.Compilation.ControlTree
{
    /// <summary>How a control class is written in markup.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ControlMarkupOptionsAttribute : Attribute
    {
        public bool AllowContent { get; set; } = true;
        public string DefaultContentProperty { get; set; }
        public string PrimaryName { get; set; }
        public string[] AlternativeNames { get; set; }
    }
}
