using System;
using System.Security.Cryptography;
using System.Text;

namespace Dd2Accessibility.Licensing
{
    /// <summary>
    /// Produces this machine's code: the uppercase hex SHA-256 of the machine name, the user name
    /// and the OS version.
    /// </summary>
    internal static class MachineCodeProvider
    {
        /// <summary>
        /// Returns false, with a null code, when the machine name or the OS version cannot be read.
        /// </summary>
        internal static bool TryGetMachineCode(out string machineCode)
        {
            try
            {
                string facts = string.Join("\n", Environment.MachineName, Environment.UserName, Environment.OSVersion.VersionString);
                machineCode = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(facts)));
                return true;
            }
            catch (InvalidOperationException)
            {
                machineCode = null;
                return false;
            }
        }
    }
}
