/*
 * Supplies network credentials and must be disposed by its owner.
 */
using System;
using System.Net;

namespace DotVVM.Integration.VisualStudio.Common.Licensing
{
    public interface IDotvvmCredentialsProvider : IDisposable
    {
        NetworkCredential GetCredentials();
    }
}
