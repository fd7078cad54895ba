/*
 * Exception carrying UIMessage for display, while the base Message keeps its default because
 * nothing is passed to Exception.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Common.Exceptions
{
    [Serializable]
    public class UIException : Exception
    {
        public UIException(string uiMessage)
        {
            UIMessage = uiMessage;
        }

        public string UIMessage { get; set; }
    }
}
