/*
 * Plain settings record for an AV controller connection and login.
 */
namespace Sellano.Codec
{
    public class AvControllerInfo
    {
        public string Type;
        public string Host;
        public int Port;
        public string Username;
        public string Password;
    }
}
