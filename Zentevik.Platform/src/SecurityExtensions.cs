/*
 * Extension helpers: an emptiness check and a plain-text conversion for SecureString, both
 * accepting null, and a one-line summary of an X509Chain's status entries for error messages.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace Zentevik.Platform
{
    public static class SecureStringHelper
    {
        public static bool IsNonEmpty(this SecureString secureString)
        {
            return secureString != null && secureString.Length > 0;
        }

        /// <summary>
        /// The plain text of the secure string; null stays null.
        /// </summary>
        public static string ToInsecureString(this SecureString secureString)
        {
            if (secureString == null)
            {
                return null;
            }

            // The plain text is copied into unmanaged memory and then read into a managed string.
            // The finally block zeroes and frees that buffer even if the read throws. The returned
            // string itself stays in ordinary managed memory.
            IntPtr unmanaged = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                return Marshal.PtrToStringUni(unmanaged);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanaged);
            }
        }
    }

    public static class X509ChainHelper
    {
        /// <summary>
        /// The chain's status entries, one "Status: information" per entry, separated by "; ".
        /// </summary>
        public static string ToErrorString(this X509Chain chain)
        {
            if (chain == null)
            {
                return string.Empty;
            }

            // An entry whose StatusInformation is null gives "Status: ". A chain with no status
            // entries gives an empty string, the same result as a null chain.
            return string.Join("; ", chain.ChainStatus.Select(x => $"{x.Status}: {x.StatusInformation?.Trim()}"));
        }
    }
}
