/*
 * Request kinds stored as ushort values from 1 to 4.
 */
namespace Solriren.Domain.Gateway.Messages
{
    public enum GatewayRequestType : ushort
    {
        Read = 1,
        Write = 2,
        Broadcast = 3,
        Change = 4,
    }
}
