/*
 * Holds a string in both plaintext and encrypted form. The constructor computes the missing form
 * through SymmetricEncrypt, and the fields never change after that. Equality goes by plaintext,
 * and ToString is disabled.
 */
using System;

namespace Sellano.Common
{

    public class EncryptedString
    {
        public enum Status { Plaintext, Ciphertext };

        private string __plaintext;
        private string __ciphertext;

        /// <summary>
        /// The default value is empty, so no encryption call is made.
        /// </summary>
        public EncryptedString()
            : this("", Status.Plaintext, true)
        {
        }

        public EncryptedString(string text, Status status)
            : this(text, status, true)
        {
        }

        public EncryptedString(string text, Status status, bool salted)
        {
            // Null or empty input sets both forms to "" without calling SymmetricEncrypt, whatever
            // the status.
            if (text == null || text.Length == 0)
            {
                __plaintext = "";
                __ciphertext = "";
                return;
            }

            switch (status)
            {
                case Status.Plaintext:
                    __plaintext = text;
                    __ciphertext = SymmetricEncrypt.Encrypt(text, salted);
                    break;
                case Status.Ciphertext:
                    __plaintext = SymmetricEncrypt.Decrypt(text, salted);
                    __ciphertext = text;
                    break;
                default:
                    // Reached only by an enum value cast from an integer outside Plaintext and
                    // Ciphertext.
                    throw new Exception("Undefined Status enum type in declaration of EncryptedString class");
            }
        }

        public string Plaintext
        {
            get { return __plaintext; }
        }

        public string Ciphertext
        {
            get { return __ciphertext; }
        }

        public override string ToString()
        {
            // Throws on every call, so an EncryptedString used in string concatenation or
            // formatting throws instead of printing; read Plaintext or Ciphertext instead.
            throw new Exception("Use of EncryptedString.ToString() is not allowed.");
        }

        /* 
         * Equality (value of plaintext .EQ.). Note that this implies that an object that is not an instance
         * of EncryptedString cannot be equal to one that is
         */
        public override bool Equals(object obj)
        {
            var x = obj as EncryptedString;
            if (x == null)
            {
                return false;
            }

            // Two instances built from the same text with different salting still compare equal
            // here.
            return Plaintext.Equals(x.Plaintext);
        }

        public override int GetHashCode()
        {
            int h = 17;
            h = 37 * h + __ciphertext.GetHashCode();
            h = 37 * h + __plaintext.GetHashCode();
            return h;
        }
    }
}
