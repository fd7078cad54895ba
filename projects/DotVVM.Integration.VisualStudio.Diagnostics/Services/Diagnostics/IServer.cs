/*
 * TCP server contract: Start binds a port, Listen accepts until Stop, and DataReceived delivers
 * text.
 */
using System;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Services.Diagnostics
{
    public interface IServer
    {
        event EventHandler<string> DataReceived;

        Task Listen();

        void Start(int port);

        void Stop();
    }
}
