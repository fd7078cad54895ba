using System;

namespace DotVVM.Integration.VisualStudio.UITestingHelper.Messages
{
    public class DefaultResponseMessage
    {
        public Exception Exception { get; set; }
    }
}
