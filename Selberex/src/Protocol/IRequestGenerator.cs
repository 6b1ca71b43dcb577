/*
 * Serialises a protocol request with an access token into bytes.
 */
namespace Selberex.Protocol
{
    public interface IRequestGenerator
    {
        byte[] GenerateRequest(ProtocolRequest request, string accessToken);
    }
}
