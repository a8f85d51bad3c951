/*
 * Returns a SimpleCipher built from the token when name is exactly "SimpleCipher", otherwise the
 * pass-through PwdCipher.Dummpy.
 */
namespace Sellano.Common
{
    public class CipherFactory
    {
        public static PwdCipher Create(string name,string token)
        {
            if (name == "SimpleCipher")
            {
                return new SimpleCipher(token);
            }
            return PwdCipher.Dummpy;
        }
    }
}
