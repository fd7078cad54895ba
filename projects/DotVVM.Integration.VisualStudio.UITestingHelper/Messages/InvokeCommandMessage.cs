/*
 * A request naming a command by group GUID and id; after decoding, its object arguments arrive as
 * JsonElement values.
 */
using System;

namespace DotVVM.Integration.VisualStudio.UITestingHelper.Messages
{
    public class InvokeCommandMessage
    {
        public Guid CommandGroup { get; set; }
        public int CommandId { get; set; }
        public object InputArg { get; set; }
        public object OutputArg { get; set; }
    }
}
