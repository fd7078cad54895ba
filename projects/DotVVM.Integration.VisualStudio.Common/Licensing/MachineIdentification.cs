using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace DotVVM.Integration.VisualStudio.Common.Licensing
{
    /// <summary>
    /// The machine id sent with a token request, as a SHA-256 hash so the raw id never leaves the machine.
    /// The id is the hardware UUID from WMI; where WMI gives none (or is not there), the machine name.
    /// </summary>
    public static class MachineIdentification
    {
        public static string GetMachineIdHash()
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(GetMachineId()));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        private static string GetMachineId()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
                {
                    foreach (var item in searcher.Get())
                    {
                        var uuid = item["UUID"]?.ToString();
                        if (!string.IsNullOrWhiteSpace(uuid))
                        {
                            return uuid;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return Environment.MachineName;
        }
    }
}
