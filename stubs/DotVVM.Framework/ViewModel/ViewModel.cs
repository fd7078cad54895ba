// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;

namespace DotVVM.Framework.ViewModel
{
    // View-model types; design-time code compares them with the user's project by full name (and the enum values as ints).

    public interface IDotvvmViewModel
    {
    }

    public abstract class DotvvmViewModelBase : IDotvvmViewModel
    {
    }

    [Flags]
    public enum Direction
    {
        None = 0
    }

    /// <summary>How a view-model property is transferred between server and client.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class BindAttribute : Attribute
    {
        public BindAttribute(Direction direction)
        {
            Direction = direction;
        }

        public Direction Direction { get; }
    }

    public enum ProtectMode
    {
        None,
        EncryptData
    }

    /// <summary>How a view-model property is protected on the client.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ProtectAttribute : Attribute
    {
        public ProtectAttribute(ProtectMode settings)
        {
            Settings = settings;
        }

        public ProtectMode Settings { get; }
    }
}
