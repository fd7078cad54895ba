/*
 * Declares types the C# compiler looks up by name: IsExternalInit for init accessors such as Msg,
 * and DoesNotReturn for nullable flow analysis.
 */
using RecordExceptions;

namespace System.Runtime.CompilerServices
{
    internal class IsExternalInit : Attribute
    {
        public IsExternalInit() : base() { }
    }
}

namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class DoesNotReturnAttribute : Attribute
    {
        public DoesNotReturnAttribute() : base() { }
    }
}

internal class RecordException_ProcessedByFody
{
    internal const string FodyVersion = "6.5.2.0";
    internal const string RecordHacker = "1.0.0.0";
}
