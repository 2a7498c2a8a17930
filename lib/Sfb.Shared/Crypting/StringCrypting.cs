using System;
using System.Security.Cryptography;
using System.Text;

namespace Sfb.Shared.Crypting
{
    /// <summary>
    /// Encrypts stored secrets for the current Windows user (DPAPI); an empty string stays empty.
    /// </summary>
    public static class StringCrypting
    {
        /// <summary>
        /// Encrypts the text.
        /// </summary>
        /// <param name="plain">The text.</param>
        /// <returns>The encrypted text, base64 encoded.</returns>
        public static string Encrypt(this string plain)
        {
            if (string.IsNullOrEmpty(plain))
            {
                return string.Empty;
            }

            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Decrypts a text encrypted with <see cref="Encrypt"/>.
        /// </summary>
        /// <param name="cipher">The encrypted text.</param>
        /// <returns>The text.</returns>
        public static string Decrypt(this string cipher)
        {
            if (string.IsNullOrEmpty(cipher))
            {
                return string.Empty;
            }

            var data = ProtectedData.Unprotect(Convert.FromBase64String(cipher), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
    }
}
