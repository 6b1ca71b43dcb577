/*
 * Reads a protocol response from a stream.
 */
using System.IO;

namespace Selberex.Protocol
{
    public interface IRequestParser
    {
        ProtocolResponse ParseResponse(Stream stream);
    }
}
