namespace DotVVM.Integration.VisualStudio.Common.Helpers
{
    /// <summary>
    /// The extra entropy the protected storages mix into ProtectedData. It must stay the same for every
    /// storage that reads a file another one wrote (LicenseStorage and LicenseUserNameProvider).
    /// </summary>
    public static class EntropyProvider
    {
        private static readonly byte[] entropy = { 0x44, 0x56, 0x56, 0x4D, 0x2D, 0x56, 0x53, 0x2D, 0x6C, 0x69, 0x63, 0x2D, 0x7E, 0x19, 0xA3, 0x5B };

        public static byte[] GetEntropy() => (byte[])entropy.Clone();
    }
}
