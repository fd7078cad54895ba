/*
 * A generic reply; when Exception is set, TestingClient rethrows it after the converter has
 * rebuilt it as an EncodableException.
 */
using System;
using System.Text.Json.Serialization;

namespace DotVVM.Integration.VisualStudio.UITestingHelper.Messages
{
    public class DefaultResponseMessage
    {
        [JsonConverter(typeof(MessageEncoder.EncodableExceptionConverter))]
        public Exception Exception { get; set; }
    }
}
