/*
 * Routes one AV command to the source named by its id.
 */
namespace Sellano.Codec.AvControl
{
    public interface IAvCommandDispatcher
    {
        void Dispatch(string srcId, EnumAvCommand cmd);
    }
}
