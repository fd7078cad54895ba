// Stand-in for DotVVM.Framework, written from this project's calls only.

namespace DotVVM.Framework.Binding.Expressions
{
    // Binding kinds. The project only compares types (typeof / IsAssignableFrom / FullName), so these carry no members.

    public interface IBinding
    {
    }

    public interface IStaticValueBinding : IBinding
    {
    }

    public interface IValueBinding : IStaticValueBinding
    {
    }

    public interface ICommandBinding : IBinding
    {
    }

    /// <summary>The delegate type of command properties (compared by name only).</summary>
    public delegate System.Threading.Tasks.Task Command();

    public class ValueBindingExpression : IValueBinding
    {
    }

    public class CommandBindingExpression : ICommandBinding
    {
    }

    public class ControlCommandBindingExpression : ICommandBinding
    {
    }

    public class StaticCommandBindingExpression : ICommandBinding
    {
    }

    public class ResourceBindingExpression : IStaticValueBinding
    {
    }

    public class ControlPropertyBindingExpression : IValueBinding
    {
    }
}
