// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;

namespace DotVVM.Framework.Controls
{
    /// <summary>Where a property may be written in markup. Both = Attribute | InnerElement; Exclude = none.</summary>
    [Flags]
    public enum MappingMode
    {
        Exclude = 0,
        Attribute = 1,
        InnerElement = 2,
        Element = InnerElement,
        Both = Attribute | InnerElement
    }
}
