// Stand-in for DotVVM.Framework, written from this project's calls only.

namespace DotVVM.Framework.Controls.Infrastructure
{
    /// <summary>The control class of a page (.dothtml / .dotmaster).</summary>
    public class DotvvmView : DotvvmControl
    {
    }
}
