// Stand-in for DotVVM.Framework, written from this project's calls only.

namespace DotVVM.Framework.Compilation.Javascript.Ast
{
    /// <summary>A JavaScript expression tree node (only passed through by this project).</summary>
    public abstract class JsExpression
    {
    }
}
