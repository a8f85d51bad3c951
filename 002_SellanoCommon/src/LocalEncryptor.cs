/*
 * Encrypts and decrypts data with Windows DPAPI (ProtectedData) in LocalMachine scope, so any
 * account on the same machine can decrypt the ciphertext, but another machine cannot. The string
 * overloads convert UTF-16 text to and from Base64, and the byte and stream overloads work on raw
 * blobs.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Sellano.Common
{
    public class LocalEncryptor
    {
        public static string Encrypt(string plainText)
        {
            // Null or empty input gives null, not an empty cipher.
            if (String.IsNullOrEmpty(plainText)) return null;

            byte[] inBytes = Encoding.Unicode.GetBytes(plainText);
            byte[] cipherBin = Encrypt(inBytes);
            return Convert.ToBase64String(cipherBin);
        }

        public static string Decrypt(string cipher)
        {
            if (String.IsNullOrEmpty(cipher)) return null;

            // Throws FormatException for text that is not Base64, and CryptographicException if
            // the blob was protected on another machine.
            byte[] cipherBin = Convert.FromBase64String(cipher);
            byte[] decrypted = Decrypt(cipherBin);
            return Encoding.Unicode.GetString(decrypted);
        }

        public static byte[] Encrypt(byte[] input)
        {
            // No optional entropy is passed, so the machine key alone protects the data.
            byte[] cipher = ProtectedData.Protect(input, null, DataProtectionScope.LocalMachine);
            return cipher;
        }

        public static byte[] Decrypt(byte[] input)
        {
            byte[] decrypted = ProtectedData.Unprotect(input, null, DataProtectionScope.LocalMachine);
            return decrypted;
        }

        public static void Encrypt(byte[] input, Stream tgt)
        {
            byte[] encrypted = Encrypt(input);
            tgt.Write(encrypted, 0, encrypted.Length);
        }

        public static void Decrypt(Stream steam, Stream tgt)
        {
            var ms = new MemoryStream();
            StreamUtil.CopyStream(steam,ms);
            byte[] decrypted = Decrypt(ms.ToArray());
            tgt.Write(decrypted, 0, decrypted.Length);
        }
    }
}
