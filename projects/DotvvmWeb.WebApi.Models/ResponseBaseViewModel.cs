/*
 * Holds response messages for users and developers, plus exception text, all as strings.
 */
using System;

namespace DotvvmWeb.WebApi.Models
{
    public class ResponseBaseViewModel
    {
        public string UIMessage { get; set; }
        public string DevMessage { get; set; }
        public string Exception { get; set; }
    }
}
