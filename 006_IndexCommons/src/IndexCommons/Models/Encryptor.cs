/*
 * Turns strings into Base64 DPAPI ciphertext and back, so secrets are kept in settings only in
 * protected form.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace IndexCommons.Models
{
    public class Encryptor
    {
        /// <summary>
        /// Both calls must use the same entropy bytes; LocalMachine scope lets any account on the
        /// same Windows machine unprotect the data, but not another machine.
        /// </summary>
        private static byte[] additionalEntropy = Encoding.UTF8.GetBytes("ADDITIONAL_ENTROPY_PLACEHOLDER");

        /// <summary>
        /// Returns an empty string instead of throwing when DPAPI raises CryptographicException.
        /// </summary>
        public static string Protect(string data)
        {
            try
            {
                var dataBytes = Encoding.UTF8.GetBytes(data);
                var encryptedBytes = ProtectedData.Protect(dataBytes, additionalEntropy, DataProtectionScope.LocalMachine);
                var result = Convert.ToBase64String(encryptedBytes);
                return result;
            }
            catch (CryptographicException)
            {
                return "";
            }
        }

        /// <summary>
        /// Blank input and CryptographicException both give an empty string; only that exception
        /// type is caught, so input that is not valid Base64 still throws FormatException.
        /// </summary>
        public static string Unprotect(string data)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(data))
                    return "";

                var dataBytes = Convert.FromBase64String(data);
                var result = ProtectedData.Unprotect(dataBytes, additionalEntropy, DataProtectionScope.LocalMachine);
                var resultString = Encoding.UTF8.GetString(result);
                return resultString;
            }
            catch (CryptographicException)
            {
                return "";
            }
        }
    }
}
