using System;

namespace DotVVM.Integration.VisualStudio.UITestingHelper.Messages
{
    /// <summary>
    /// A reply that repeats the command's group, id and input, together with an integer result and
    /// its CommandStatus bits.
    /// </summary>
    public class InvokeCommandResponseMessage
    {
        public Guid CommandGroup { get; set; }
        public int CommandId { get; set; }
        public object InputArg { get; set; }
        public int Result { get; set; }
        public CommandStatus Status { get; set; }
    }
}
