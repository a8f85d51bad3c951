using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Configuration;

//
// Note that all encryption is done using AES ("Rijindale") cipher.  Do NOT mix encrypion algorithms
//

namespace Sellano.Common
{
    /// <summary>
    /// The methods in this class provide the facility to encrypt and decrypt using .NET's implementation of the AES cipher.
    /// Both strongly and weakly symmetric encryption algorithms are provided.
    /// </summary>
    public static class SymmetricEncrypt
    {

        #region Constant Initialization

        // Salted AES-256-bit Initialization Vectors
        private static readonly byte[] SYMMETRIC_INITVECTOR = new byte[16];

        // Strongly Symmetric Key, 256-bit (used for AES-256)
        private static readonly byte[] SYMMETRIC_KEY = new byte[KEY_LENGTH];

        // Change number of bytes to 32 for AES-256
        private const int KEY_LENGTH = 32;

        // configuration key for haxor key
        private static readonly string CONFIGKEY_SALT = "Salt";

        /// <summary>
        /// Characters removed from both ends of decrypted text.
        /// </summary>
        private static readonly char[] SPACE = { ' ', '\0' };

        #endregion Constant Initialization

        #region Property

        // Salted Symmetric Key, 256-bit (used for AES-256)
        private static byte[] SymmetricKey
        {
            // Falls back to the fixed key unless the derived key has exactly KEY_LENGTH bytes.
            // When derivation fell back, salted and unsalted calls give the same output.
            get
            {
                try
                {
                    if (__symmetricKey != null && __symmetricKey.Length == KEY_LENGTH)
                        return __symmetricKey;

                    return SYMMETRIC_KEY;
                }
                catch (Exception)
                {
                    return SYMMETRIC_KEY;
                }
            }
        }

        /// <summary>
        /// Must stay declared after SYMMETRIC_KEY, SYMMETRIC_INITVECTOR and CONFIGKEY_SALT, because
        /// static initializers run in text order and CreateSymmetricKey reads them. The key is
        /// built once per process. A changed Salt setting takes effect only after a restart, and
        /// salted ciphertext decrypts only under the same Salt.
        /// </summary>
        private static readonly byte[] __symmetricKey = CreateSymmetricKey();
        
        #endregion Property

        #region Public Methods
        // Overloaded methods to accommodate various syntax usage

        #region Public Encrypt
        /// <summary>
        /// This method encrypts plaintext using a strongly symmetric key and stores the results in a file.
        /// </summary>
        /// <param name="fileInName"> A string containing the fully-qualified source file name.</param>
        /// <param name="fileOutName"> A string containing the fully-qualified destination file name.</param>
        public static void Encrypt(string fileInName, string fileOutName)
        {
            Encrypt(fileInName, fileOutName, true, false);
        }

        /// <summary>
        /// This method encrypts plaintext and stores the results in a file.
        /// </summary>
        /// <param name="fileInName"> A string containing the fully-qualified source file name.</param>
        /// <param name="fileOutName"> A string containing the fully-qualified destination file name.</param>
        /// <param name="salted"> True for strong symmetric (salted) encryption; False for weak symmetric (unsalted) encryption.</param>
        public static void Encrypt(string fileInName, string fileOutName, bool salted)
        {
            Encrypt(fileInName, fileOutName, salted, false);
        }


        /// <summary>
        /// This method encrypts plaintext and stores the results in a file.
        /// </summary>
        /// <param name="fin">An open FileStream containing source data.</param>
        /// <param name="fout">An open FileStream; the results will be written to this file.</param>
        public static void Encrypt(FileStream fin, FileStream fout)
        {
            Encrypt(fin, fout, true, false);
        }

        /// <summary>
        /// This method encrypts plaintext and stores the results in a file.
        /// </summary>
        /// <param name="fin">An open FileStream containing source data.</param>
        /// <param name="fout">An open FileStream; the results will be written to this file.</param>
        /// <param name="salted"> True for strong symmetric (salted) encryption; False for weak symmetric (unsalted) encryption.</param>
        public static void Encrypt(FileStream fin, FileStream fout, bool salted)
        {
            Encrypt(fin, fout, salted, false);
        }
        #endregion Public Encrypt

        #region Public Decrypt
        /// <summary>
        /// This method opens a specified file containing ciphertext, decrypts it using a strongly symmetric key and stores the results in another file.
        /// </summary>
        /// <param name="fileInName"> A string containing the fully-qualified source file name.</param>
        /// <param name="fileOutName"> A string containing the fully-qualified destination file name.</param>
        public static void Decrypt(string fileInName, string fileOutName)
        {
            // Every Decrypt overload routes to Encrypt with decrypt set to true; the fourth
            // argument only selects the direction.
            Encrypt(fileInName, fileOutName, true, true);
        }

        /// <summary>
        /// This method opens a specified file containing ciphertext, decrypts it, and stores the results in another file.
        /// </summary>
        /// <param name="fileInName"> A string containing the fully-qualified source file name.</param>
        /// <param name="fileOutName"> A string containing the fully-qualified destination file name.</param>
        /// <param name="salted"> True for strongly symmetric (salted) decryption; False for weakly symmetric (unsalted) decryption.</param>
        public static void Decrypt(string fileInName, string fileOutName, bool salted)
        {
            Encrypt(fileInName, fileOutName, salted, true);
        }

        /// <summary>
        /// This method decrypts ciphertext and stores the results in a file.
        /// </summary>
        /// <param name="fin">An open FileStream containing source data.</param>
        /// <param name="fout">An open FileStream; the results will be written to this file.</param>
        public static void Decrypt(FileStream fin, FileStream fout)
        {
            Encrypt(fin, fout, true, true);
        }

        /// <summary>
        /// This method decrypts ciphertext and stores the results in a file.
        /// </summary>
        /// <param name="fin">An open FileStream containing source data.</param>
        /// <param name="fout">An open FileStream; the results will be written to this file.</param>
        /// <param name="salted"> True for strongly symmetric (salted) decryption; False for weakly symmetric (unsalted) decryption.</param>
        public static void Decrypt(FileStream fin, FileStream fout, bool salted)
        {
            Encrypt(fin, fout, salted, true);
        }
        #endregion Public Decrypt

        /// <summary>
        /// This method converts a string input to a Base64 encrypted string output:  Encrypt(plaintext) -> ciphertext.
        /// </summary>
        /// <param name="plaintext">The string to encrypt.</param>
        /// <returns>Encrypted string.</returns>
        public static string Encrypt(string plaintext)
        {
            return Encrypt(plaintext, true);
        }

        /// <summary>
        /// This method converts a string input to a Base64 encrypted string output:  Encrypt(plaintext) -> ciphertext.
        /// </summary>
        /// <param name="plaintext">The string to encrypt.</param>
        /// <param name="salted">True for strongly symmetric (salted) encryption; False for weakly symmetric (unsalted) encryption.</param> 
        /// <returns>Encrypted string.</returns>
        public static string Encrypt(string plaintext, bool salted)
        {
            // The string form is Base64 of the AES output with its '=' padding replaced by a count
            // digit. A null plaintext makes every step fail and yields null.
            var oldCipher = OldEncrypt(plaintext, salted);
            return Cipher2Mod(oldCipher);
        }

        /// <summary>
        /// This method converts a Base64 encrypted string input to a string output:  Decrypt(ciphertext) -> plaintext.
        /// </summary>
        /// <param name="modCipher">The string to decrypt.</param>
        /// <returns>Decrypted string.</returns>
        public static string Decrypt(string modCipher)
        {
            return Decrypt(modCipher, true);
        }

        /// <summary>
        /// This method converts a Base64 encrypted string input to a string output:  Decrypt(ciphertext) -> plaintext.
        /// </summary>
        /// <param name="modCipher">The string to decrypt.</param>
        /// <param name="salted">True for strongly symmetric (salted) decryption; False for weakly symmetric (unsalted) decryption.</param> 
        /// <returns>Decrypted string.</returns>
        public static string Decrypt(string modCipher, bool salted)
        {
            // The count-digit form is tried first. When that does not decrypt, the input is tried
            // as plain Base64, so strings made without Cipher2Mod still work. Example: an unpadded
            // Base64 string ending in "5" first gets five '=' appended, fails to parse, and
            // succeeds on the second try.
            var cipher = Mod2Cipher(modCipher);
            var txt = OldDecrypt(cipher, salted);
            if (txt != null)
            {
                return txt;
            }

            return OldDecrypt(modCipher, salted);
        }

        /// <summary>
        /// The last character must be a decimal digit giving the number of '=' to restore. A
        /// non-digit end, an empty string or null make the conversion throw, and the input comes
        /// back unchanged.
        /// </summary>
        private static string Mod2Cipher(string modCiphertext)
        {
            var ciphertext = modCiphertext;
            try
            {
                var c = Convert.ToInt32("" + ciphertext[ciphertext.Length - 1]);
                ciphertext = ciphertext.Substring(0, ciphertext.Length - 1) + new string('=', c);
                return ciphertext;
            }
            catch (Exception)
            {
                return modCiphertext;
            }
        }

        /// <summary>
        /// This method converts a cipher to a MOD cipher, e.g. UD8wWazxqw4npzZGZ3+itA== => UD8wWazxqw4npzZGZ3+itA2
        /// </summary>
        /// <param name="ciphertext">The cipher to convert.</param>
        /// <returns>MOD cipher.</returns>
        private static string Cipher2Mod(string ciphertext)
        {
            var tmpCiphertext = ciphertext;
            try
            {
                // Base64 ends in at most two '=', so the appended count is 0, 1 or 2. "0" is
                // appended even when there is none, so Mod2Cipher can always strip one character.
                // Null input throws and comes back as null.
                var count = 0;
                while (tmpCiphertext.Length > 0 && tmpCiphertext[tmpCiphertext.Length - 1] == '=')
                {
                    count++;
                    if (count >= 10)
                    {
                        return ciphertext;
                    }

                    tmpCiphertext = tmpCiphertext.Substring(0, tmpCiphertext.Length - 1);
                }

                tmpCiphertext = tmpCiphertext + count;
                return tmpCiphertext;
            }
            catch (Exception)
            {
                return ciphertext;
            }
        }
        #endregion Public Methods

        #region Private Methods
        // Workhorse methods - Use these as a starting point for filestream encryption

        private static byte[] EncryptToBytes(string plaintext, bool salted)
        {
            // Salted uses the derived key; unsalted always uses the fixed key.
            if (salted)
            {
                return EncryptToBytes(plaintext, SymmetricKey);
            }

            return EncryptToBytes(plaintext, SYMMETRIC_KEY);
        }

        /// <summary>
        /// Any failure, such as a null plaintext or a key that is not 16, 24 or 32 bytes, gives
        /// null instead of an exception.
        /// </summary>
        private static byte[] EncryptToBytes(string plaintext, byte[] keyVector)
        {
            try
            {
                var Encoder = new UTF8Encoding();
                var rijn = new RijndaelManaged();
                // RijndaelManaged defaults to CBC with PKCS7 padding and 16-byte blocks; the IV
                // length must match that block size.
                var Encryptor = rijn.CreateEncryptor(keyVector, SYMMETRIC_INITVECTOR);
                var msEncrypt = new MemoryStream();
                var csEncrypt = new CryptoStream(msEncrypt, Encryptor, CryptoStreamMode.Write);
                var bytesPlaintext = Encoder.GetBytes(plaintext);

                csEncrypt.Write(bytesPlaintext, 0, bytesPlaintext.Length);
                csEncrypt.FlushFinalBlock();

                return msEncrypt.ToArray();

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A null from EncryptToBytes makes the Base64 conversion throw, so null comes back.
        /// </summary>
        private static string OldEncrypt(string plaintext, bool salted)
        {
            try
            {
                var txt = Convert.ToBase64String(EncryptToBytes(plaintext, salted));
                return txt;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Returns null on any failure, including a wrong key or damaged data, after writing the
        /// error to the console. Decrypt relies on that null to try its fallback.
        /// </summary>
        private static string OldDecrypt(string ciphertextAsBase64, bool salted)
        {
            try
            {
                var Encoder = new UTF8Encoding();
                var bytesCiphertext = Convert.FromBase64String(ciphertextAsBase64);
                // Plaintext is never longer than its ciphertext, so one buffer of that length
                // holds it; the unused tail stays zero.
                var bytesPlaintext = new byte[bytesCiphertext.Length];
                var rijn = new RijndaelManaged();
                ICryptoTransform Decryptor;

                if (salted)
                {
                    Decryptor = rijn.CreateDecryptor(SymmetricKey, SYMMETRIC_INITVECTOR);
                }
                else
                {
                    Decryptor = rijn.CreateDecryptor(SYMMETRIC_KEY, SYMMETRIC_INITVECTOR);
                }

                using (var msDecrypt = new MemoryStream(bytesCiphertext))
                using (var csDecrypt = new CryptoStream(msDecrypt, Decryptor, CryptoStreamMode.Read))
                {
                    csDecrypt.Read(bytesPlaintext, 0, bytesPlaintext.Length);
                    var txt = Encoder.GetString(bytesPlaintext);
                    msDecrypt.Dispose();
                    csDecrypt.Dispose();
                    // Trims the zero tail left in the buffer. Spaces and '\0' at either end of the
                    // original text are lost as well.
                    return txt.Trim(SPACE);
                }
            }
            catch (FormatException e)
            {
                Console.WriteLine("SymmetricEncrypt.Decrypt caught a {0}", e.GetType());
                Console.WriteLine(e.Message);
                return null;
            }
            catch (Exception E)
            {
                Console.WriteLine("SymmetricEncrypt.Decrypt caught a {0}", E.GetType());
                Console.WriteLine(E.Message);
                return null;
            }
        }


        /// <summary>
        /// This method opens a specified file containing plaintext, encrypts it, and stores the results in another file.
        /// </summary>
        /// <param name="fileInName"> A string containing the fully-qualified source file name.</param>
        /// <param name="fileOutName"> A string containing the fully-qualified destination file name.</param>
        /// <param name="salted"> True for strongly symmetric (salted) encryption; False for weakly symmetric (unsalted) encryption.</param>
        /// <param name="decrypt"> True for decryption; False for encryption.</param>
        private static void Encrypt(string fileInName, string fileOutName, bool salted, bool decrypt)
        {
            // open source file for read-only access
            try
            {
                // Only a missing input file is caught here; other errors, including those from the
                // stream overload, reach the caller.
                var fin = new FileStream(fileInName, FileMode.Open, FileAccess.Read);
                var fout = new FileStream(fileOutName, FileMode.OpenOrCreate, FileAccess.Write);

                // if file already exists, cryptostream will append to existing file
                // and will not overwrite a file that has already been encrypted. so set length to 0
                fout.SetLength(0);

                Encrypt(fin, fout, salted, decrypt);

            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine("SymmetricEncrypt.Encrypt caught a {0}", e.GetType());
                Console.WriteLine(e.Message);
            }
        }


        /// <summary>
        /// This method encrypts plaintext and stores the results in a file.
        /// </summary>
        /// <param name="fin">An open FileStream containing source data.</param>
        /// <param name="fout">An open FileStream; the results will be written to this file.</param>
        /// <param name="salted"> True for strongly symmetric (salted) encryption; False for weakly symmetric (unsalted) encryption.</param>
        /// <param name="decrypt"> True for decryption; False for encryption.</param>
        private static void Encrypt(FileStream fin, FileStream fout, bool salted, bool decrypt)
        {
            // File output is raw cipher bytes, without the Base64 or count-digit form of the
            // string methods, so the two are not interchangeable. The output is emptied first,
            // then the input is copied through in 100-byte chunks up to its length at the start.
            try
            {
                fout.SetLength(0);
                var bin = new byte[100];
                long rdlen = 0;              // total bytes processed
                var totlen = fin.Length;     // total bytes to process
                int len;
                System.Security.Cryptography.SymmetricAlgorithm sa = System.Security.Cryptography.SymmetricAlgorithm.Create();
                if (salted)
                {
                    sa.Key = SymmetricKey;
                }
                else
                {
                    sa.Key = SYMMETRIC_KEY;
                }

                sa.IV = SYMMETRIC_INITVECTOR;
                CryptoStream encStream;

                if (decrypt)
                {
                    encStream = new CryptoStream(fout, sa.CreateDecryptor(sa.Key, sa.IV), CryptoStreamMode.Write);
                    Console.WriteLine("Decrypting...");
                }
                else
                {
                    encStream = new CryptoStream(fout, sa.CreateEncryptor(sa.Key, sa.IV), CryptoStreamMode.Write);
                    Console.WriteLine("Encrypting...");
                }

                while (rdlen < totlen)
                {                          // loop until whole file has been processed
                    len = fin.Read(bin, 0, 100);                  // read 100 bytes from the input filestream
                    encStream.Write(bin, 0, len);                 // write the data to the cryptostream
                    rdlen = rdlen + len;                      // update the total bytes processed
                    Console.WriteLine("{0} bytes processed out of {1} bytes", rdlen, totlen);
                }
                sa.Clear();
                // Disposing the CryptoStream writes the final padded block and closes fout with
                // it. On decryption, a wrong key or a cut-off file surfaces here as a
                // CryptographicException. This must run before fout.Close.
                encStream.Dispose();
                fout.Close();
                fin.Close();
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                Console.WriteLine("SymmetricEncrypt.Encrypt caught a {0}", e.GetType());
                Console.WriteLine(e.Message);
                fin.Close();
                fout.Close();
                // the wrong key or corrupted content: the caller must not take the output for the result
                throw;
            }
            catch (NullReferenceException e)
            {
                Console.WriteLine("SymmetricEncrypt.Encrypt caught a {0}", e.GetType());
                Console.WriteLine(e.Message);
                fin.Close();
                fout.Close();
            }
            catch (ArgumentNullException e)
            {
                Console.WriteLine("SymmetricEncrypt.Encrypt caught a {0}", e.GetType());
                Console.WriteLine(e.Message);
                fin.Close();
                fout.Close();
            }
            catch (FormatException e)
            {
                Console.WriteLine("SymmetricEncrypt.Encrypt caught a {0}", e.GetType());
                Console.WriteLine(e.Message);
                fin.Close();
                fout.Close();
            }
            catch (ObjectDisposedException e)
            {
                Console.WriteLine("SymmetricEncrypt.Encrypt caught a {0}", e.GetType());
                Console.WriteLine(e.Message);
                fin.Close();
                fout.Close();
            }
        }


        /// <summary>
        /// This method converts a MemoryStream to a String.
        /// </summary>
        /// <param name="m">The MemoryStream to convert.</param>
        /// <returns>String version of the MemoryStream.</returns>
        private static string GetStringFromMemoryStream(MemoryStream m)
        {
            try
            {
                if (m == null || m.Length == 0)
                {
                    return null;
                }

                m.Flush();
                m.Position = 0;
                var r = new StreamReader(m);
                var s = r.ReadToEnd();
                return s;
            }
            catch (ObjectDisposedException e)
            {
                Console.WriteLine("SymmetricEncrypt.GetStringFromMemoryStream caught a {0}", e.GetType());
                Console.WriteLine(e.Message);
                return null;
            }
        }


        /// <summary>
        /// This method converts a String to a MemoryStream.
        /// </summary>
        /// <param name="s">The String to convert.</param>
        /// <returns>MemoryStream version of the String.</returns>
        private static MemoryStream GetMemoryStreamFromString(string s)
        {
            if (s == null || s.Length == 0)
            {
                return null;
            }

            var m = new MemoryStream();
            var w = new StreamWriter(m);
            w.Write(s);
            w.Flush();
            return m;
        }
        #endregion Private Methods

        #region Salt

        /// <summary>
        /// Derives the salted key. The "Salt" app setting is encrypted with the fixed key and IV,
        /// and the cipher bytes are repeated to fill 32 bytes. Example: a 10-byte salt gives one
        /// 16-byte AES block, copied twice. A missing setting makes the encryption return null, and
        /// the catch falls back to the fixed key.
        /// </summary>
        private static byte[] CreateSymmetricKey()
        {
            try
            {
                var salt = ConfigurationManager.AppSettings[CONFIGKEY_SALT];
                var saltbytes = EncryptToBytes(salt, SYMMETRIC_KEY);
                var bytelen = saltbytes.Length;
                if (bytelen < 4)
                {
                    return SYMMETRIC_KEY;
                }

                var keyVector = new byte[KEY_LENGTH];
                for (var i = 0; i < KEY_LENGTH; ++i)
                {
                    keyVector[i] = saltbytes[i % bytelen];
                }

                return keyVector;
            }
            catch (Exception)
            {
                return SYMMETRIC_KEY;
            }
        }

        #endregion Salt
    }
}
