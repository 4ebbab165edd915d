/*
 * Wraps the Windows Data Protection API through ProtectedData. Text is UTF-8 encoded, protected
 * and returned as Base64, and Unprotect reverses those steps. With the default CurrentUser scope,
 * only the same Windows user can decrypt. A null and an empty entropy both mean none. Unprotect
 * throws on invalid Base64 or data that fails to decrypt.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace MelbeNor.Logic.Helpers
{
    public static class Encryption
    {
        public static string Protect(
                string clearText, 
                string entropy = null, 
                DataProtectionScope scope = DataProtectionScope.CurrentUser)
        {
            if (clearText == null)
                throw new ArgumentNullException("clearText");

            byte[] clearData = Encoding.UTF8.GetBytes(clearText);
            byte[] entropyBytes = string.IsNullOrEmpty(entropy) ? null : Encoding.UTF8.GetBytes(entropy);

            byte[] encryptedData = ProtectedData.Protect(clearData, entropyBytes, scope);
            return Convert.ToBase64String(encryptedData);
        }

        public static string Unprotect(
                string encryptedText, 
                string entropy = null, 
                DataProtectionScope scope = DataProtectionScope.CurrentUser)
        {
            if (encryptedText == null)
                throw new ArgumentNullException("encryptedText");

            byte[] encryptedBytes = Convert.FromBase64String(encryptedText);
            byte[] entropyBytes = string.IsNullOrEmpty(entropy) ? null : Encoding.UTF8.GetBytes(entropy);

            byte[] clearData = ProtectedData.Unprotect(encryptedBytes, entropyBytes, scope);
            return Encoding.UTF8.GetString(clearData);
        }
    }
}
