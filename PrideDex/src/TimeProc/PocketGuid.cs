/*
 * Declares two native entry points of the device's coredll.dll. CryptAcquireContext returns a
 * provider handle through its ref argument, which CryptGenRandom then takes to fill a byte array.
 * SetLastError keeps each failure code readable.
 */
using System;
using System.Runtime.InteropServices;

namespace TimeProc.TimeProc
{
    public class PocketGuid
    {
        /// <summary>
        /// The device's cryptography API, used for random bytes.
        /// </summary>
        public class WinApi
        {
            [DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool CryptAcquireContext(
                ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

            [DllImport("coredll.dll", SetLastError = true)]
            public static extern bool CryptGenRandom(IntPtr hProv, int dwLen, byte[] pbBuffer);
        }
    }
}
