/*
 * Adapts a typed Transform to IResponseTransformer's untyped ToObject by returning its result as
 * object.
 */
namespace Sellano.Codec.D3
{
    internal abstract class D3ResponseTransformer<T> : IResponseTransformer
    {
        public object ToObject(string response)
        {
            return Transform(response);
        }

        public abstract T Transform(string response);
    }
}
