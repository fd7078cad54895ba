/*
 * Exception type that carries only a message and adds no data.
 */
using System;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorFeatures.MoveToResources
{
    
    public class DuplicateKeyException : Exception
    {
        public DuplicateKeyException(string msg) : base(msg) { }
    }
}
