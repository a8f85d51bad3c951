/*
 * Pass-through cipher: Encrypt and Decrypt return text unchanged unless overridden, and Dummpy is
 * a shared instance.
 */
namespace Sellano.Common
{
    public class PwdCipher
    {
        public static PwdCipher Dummpy = new PwdCipher();

        public virtual string Decrypt(string text)
        {
            return text;
        }

        public virtual string Encrypt(string text)
        {
            return text;
        }
    }
}
