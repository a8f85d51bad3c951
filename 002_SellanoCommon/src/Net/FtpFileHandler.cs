/*
 * Callback signature taking an endpoint string, a file name and a MemoryStream.
 */
using System.IO;

namespace Sellano.Common.Net
{
    public delegate void FtpFileHandler(string endPoint, string fileName, MemoryStream stream);
}
