/*
 * Protects the licence files with the Windows data-protection API for the current user: only the
 * same user on the same machine can read them back. No key is held here; the system keeps it.
 * The protected bytes are stored as Base64 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LicenseManagerForRvt.Helpers
{
    public static class EncryptHelper
    {
        public static string EncryptString(string plainText)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Throws when the file is missing, is not Base64 or was protected by another user; the
        /// callers turn that into "no licence".
        /// </summary>
        public static string DecryptFileToString(string path)
        {
            byte[] data = Convert.FromBase64String(File.ReadAllText(path).Trim());
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
        }
    }
}
