// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;

namespace DotVVM.Framework.Compilation
{
    /// <summary>What a binding name ("value", "command", ...) stands for: the binding expression class.</summary>
    public class BindingParserOptions
    {
        public Type BindingType { get; }

        public BindingParserOptions(Type bindingType)
        {
            BindingType = bindingType;
        }
    }
}
