namespace DotVVM.Integration.VisualStudio.Common.Options
{
    /// <summary>
    /// The proxy the extension's web requests go through (Tools > Options); Port is kept as typed.
    /// </summary>
    public class ProxyOptionsData
    {
        public bool Enabled { get; set; }
        public bool BypassOnLocal { get; set; }
        public string Url { get; set; }
        public string Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
